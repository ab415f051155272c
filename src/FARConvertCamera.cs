/*
 * Switches the Vuforia camera between front and back and keeps the AR node and orientation in
 * step; FAR3DInteraction reads isCameraFront to invert vertical drag input.
 */
using UnityEngine;
using System.Collections;
using Vuforia;

public class FARConvertCamera : MonoBehaviour {
    public GameObject aroNode;
    public FARTrackingStateController trackingState;
    public AnimationsManager animationManager;
    public OrientationHandler orientation;
    [HideInInspector]
    public bool isCameraFront;

    public void ConvertCameraDir(string direction) {
        // Every call negates the node's z scale, so two calls restore its first sign; the camera
        // is then stopped, deinitialised and started again, with "0" selecting front and any other
        // string back.
        aroNode.transform.localScale = new Vector3(aroNode.transform.localScale.x, aroNode.transform.localScale.y, aroNode.transform.localScale.z * (-1));
        CameraDevice.Instance.Stop();
        CameraDevice.Instance.Deinit();
        if(direction.Equals("0")) {
            CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_FRONT);
            isCameraFront = true;
        } else {
            CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_BACK);
            isCameraFront = false;
        }
        CameraDevice.Instance.Start();
        orientation.changeAroOrientation();       
    }
    IEnumerator change() {
        yield return new WaitForSeconds(0.5f);
        orientation.changeAroOrientation();
        if(trackingState.isTracking) {
            animationManager.PlayAnimationTo3D();
        } else {
            animationManager.PlayAnimationTo2D();
        }
    }
}
