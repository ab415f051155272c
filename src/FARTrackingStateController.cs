/*
 * Sizes the image target and switches content between its 3D and 2D presentation as Vuforia
 * tracking changes. Start registers this component for trackable events; a detected, tracked or
 * extended-tracked status sets isTracking and plays the 3D animation, and any other status plays
 * the 2D one. The target's uniform scale is recomputed from the recognised target size, the
 * content's height-to-width ratio aroScaleH and the message handler's magnification.
 */
using UnityEngine;
using Vuforia;

public class FARTrackingStateController : MonoBehaviour, ITrackableEventHandler
{
    private TrackableBehaviour mTrackableBehaviour;
    public FARCloudRecoHandle cloudRecoHandler;
    public FARMessageHandle messageHandler;
    public FARConvertCamera convertCamera;
    public OrientationHandler orientationHandle;
    public AnimationsManager animationManager;
    public GameObject aroNode;
    public GameObject arCamera;

    public bool isTracking { get; private set; }

    private float aroScaleH = 1;

    private float screenHeight;
    private float screenWidth;

    private float screenScaleH;

    private bool isTrackingConvert = false;

    // Use this for initialization
    void Start()
    {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
    }

    public void OnTrackableStateChanged(
                                    TrackableBehaviour.Status previousStatus,
                                    TrackableBehaviour.Status newStatus)
    {
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            isTracking = true;
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + "=found");

            changeImageTargetSize();
            animationManager.PlayAnimationTo3D();

        }
        else
        {
            isTracking = false;
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + "=lost");
            //隐藏资源
            animationManager.PlayAnimationTo2D();
        }
    }

    public void setAroScaleH(float aroScaleH)
    {
        this.aroScaleH = aroScaleH;
        changeImageTargetSize();
        // The animation for the current tracking state is replayed so the content follows the new
        // ratio at once.
        if (isTracking)
        {
            animationManager.PlayAnimationTo3D();
        }
        else {
            animationManager.PlayAnimationTo2D();
        }
    }

    public float getAroScaleH()
    {
        return aroScaleH;
    }

    public void changeImageTargetSize()
    {
        float mScale;
        // Content taller than the target's own ratio is fitted by height, otherwise by width; e.g.
        // targetSize (200, 300) with aroScaleH 0.75 gives 200 times magnification, and with
        // aroScaleH 2 gives 300/2 = 150 times magnification. A zero result falls back to 1.
        if (aroScaleH > cloudRecoHandler.targetSize.y / cloudRecoHandler.targetSize.x)
        {
            mScale = cloudRecoHandler.targetSize.y / aroScaleH * messageHandler.magnification;
        }
        else
        {
            mScale = cloudRecoHandler.targetSize.x * messageHandler.magnification;
        }
        mScale=mScale==0?1:mScale;
        transform.localScale = Vector3.one * mScale;
    }
}
