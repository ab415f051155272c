/*
 * Animates aroNodeTransform over half a second between a world-space pose in front of the camera
 * and the origin of its parent. PlayAnimationTo2D and PlayAnimationTo3D each set their own flag,
 * clear the other, and record the start time and pose that Update interpolates from every frame.
 * Before the 2D move, overlayPosition is pushed forward to a distance where the target's x scale
 * fits the view.
 */
using UnityEngine;

public class AnimationsManager : MonoBehaviour {

    public Transform overlayPosition;
    public GameObject imageTarget;
    public Transform aroNodeTransform;

    public OrientationHandler orientationHandle;
    public Transform arCameraTransform;

    public FARConvertCamera convertCamera;

    bool mDoAnimationTo2D = false;
    bool mDoAnimationTo3D = false;
    
    /// <summary>
    /// Animation length in seconds; t reaches 1 after this long.
    /// </summary>
    private float time = 0.5f;
    float startTime;
    Quaternion startRotation;
    Vector3 startPosition;
    float fieldOfView;

    // Use this for initialization
    void Start () {
        fieldOfView = Camera.main.fieldOfView;
	}
	
	// Update is called once per frame
	void Update () {
        // Lerp clamps t to 0..1, so after 0.5 s the pose sits exactly on its goal; at 0.25 s, t is
        // 0.5 and the node is halfway.
        float t = (Time.time - startTime) / time;

        if (mDoAnimationTo2D) {
            aroNodeTransform.position = Vector3.Lerp(startPosition, overlayPosition.position, t);
            aroNodeTransform.rotation = Quaternion.Lerp(startRotation, overlayPosition.rotation, t);

            if (Vector3.Distance(aroNodeTransform.position, overlayPosition.position) == 0 && Quaternion.Angle(startRotation, aroNodeTransform.rotation) == 0)
            {
                mDoAnimationTo2D = false;
            }
        }

        if (mDoAnimationTo3D) {
            aroNodeTransform.localPosition = Vector3.Lerp(startPosition, Vector3.zero, t);
            aroNodeTransform.localRotation = Quaternion.Lerp(startRotation, Quaternion.identity, t);

            if (Vector3.Distance(aroNodeTransform.localPosition, Vector3.zero) == 0 && Quaternion.Angle(Quaternion.identity, aroNodeTransform.localRotation) == 0)
            {
                mDoAnimationTo3D = false;
            }
        }
        
    }

    public void PlayAnimationTo2D() {
        mDoAnimationTo2D = true;
        mDoAnimationTo3D = false;

        overlayPosition.localPosition = Vector3.forward * caculateDistence();

        startTime = Time.time;
        startPosition = aroNodeTransform.position;
        startRotation = aroNodeTransform.rotation;
    }


    public void PlayAnimationTo3D() {
        mDoAnimationTo2D = false;
        mDoAnimationTo3D = true;

        startTime = Time.time;
        startPosition = aroNodeTransform.localPosition;
        startRotation = aroNodeTransform.localRotation;
    }

    float caculateDistence() {

        // With the front camera the last read field of view is reused; Start reads the first.
        if (!convertCamera.isCameraFront)
        {
            fieldOfView = Camera.main.fieldOfView;
        }

        float scaleH = imageTarget.transform.localScale.x;
        // Visible height at unit distance, 2·tan(fov/2); a 60 degree view gives about 1.155.
        float screenH = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * 2;
        float screenW = screenH * Camera.main.aspect;

        if (orientationHandle.isLand)
        {
            float tmp = screenW;
            screenW = screenH;
            screenH = tmp;
        }

        float scaleTmp;

        float screenScaleH = screenH / screenW;

        float aroScaleH = imageTarget.GetComponent<FARTrackingStateController>().getAroScaleH();
        // A target that is taller relative to its width than the screen is limited by height, so
        // the width to match is screenH / aroScaleH; otherwise it is the full screen width.
        if (aroScaleH > screenScaleH)
        {
            scaleTmp = screenH / aroScaleH;
        }
        else {
            scaleTmp = screenW;
        }
        
        // Visible size grows linearly with distance, so the target's x scale over the
        // unit-distance width is the distance where they match.
        return scaleH / scaleTmp;
    }

}
