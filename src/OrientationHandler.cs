/*
 * Maps orientation names received as strings onto the screen and onto the rotation of the 2D
 * content. changeScreenOrientation sets Unity's screen orientation directly and ignores unknown
 * names. changeContentOrientation records the content orientation and landscape flag, then rotates
 * position2dTransform through changeAroOrientation, whose landscape angles also depend on whether
 * the front camera is in use.
 */
using UnityEngine;
using Vuforia;

public class OrientationHandler : MonoBehaviour
{
    [HideInInspector]
    public DeviceOrientation currentAroOrientation;
    public Transform aroNodeTransform;
    public Transform position2dTransform;
    public FARTrackingStateController trckingController;
    public FARConvertCamera convertCamera;
    public AnimationsManager animationManager;
    [HideInInspector]
    public bool isLand=false;

    // Use this for initialization
    void Start()
    {
    }

	public void changeScreenOrientation(string orientation){
		switch (orientation) {
		case "Portrait":
			Screen.orientation = ScreenOrientation.Portrait;
			break;
		case "PortraitUpsideDown":
			Screen.orientation = ScreenOrientation.PortraitUpsideDown;
			break;
		case "LandscapeRight":
			Screen.orientation = ScreenOrientation.LandscapeRight;
			break;
		case "LandscapeLeft":
			Screen.orientation = ScreenOrientation.LandscapeLeft;
			break;
		case "AutoRotation":
			Screen.orientation = ScreenOrientation.AutoRotation;
			break;
		default:
			break;
		}
	}          

    public void changeContentOrientation(string orientation)
    {      
        //先重置方向
        currentAroOrientation = DeviceOrientation.Portrait;
        // An unknown name leaves the orientation at the Portrait reset but keeps the previous
        // isLand value.
        switch (orientation)
        {
            case "Portrait":
                currentAroOrientation = DeviceOrientation.Portrait;
                isLand = false;
                break;
            case "LandscapeLeft":
                currentAroOrientation = DeviceOrientation.LandscapeLeft;
                isLand = true;
                break;
            case "LandscapeRight":
                currentAroOrientation =  DeviceOrientation.LandscapeRight;
                isLand = true;
                break;
            case "PortraitUpsideDown":
                currentAroOrientation =  DeviceOrientation.PortraitUpsideDown;
                isLand = false;
                break;
            default:
                break;
        }
       
        changeAroOrientation();
        // With the target untracked and content present, the 2D animation is replayed after the
        // rotation changes.
        if (!trckingController.isTracking && aroNodeTransform.childCount > 0)
        {         
            animationManager.PlayAnimationTo2D();
        }

    }
    //改变2D对象的方向
    public void changeAroOrientation()
    {

		switch (currentAroOrientation)
		{
		case DeviceOrientation.Portrait:
			position2dTransform.localRotation = Quaternion.Euler(-90,90,-90);
			break;  
			case DeviceOrientation.LandscapeLeft:	
				// With the front camera the two landscape cases swap their x angles of -180 and 0.
				if (convertCamera.isCameraFront) {
					position2dTransform.localRotation = Quaternion.Euler (-180,90,-90);
				} else {
					position2dTransform.localRotation = Quaternion.Euler (0,90,-90);
				}
				break;  
			case DeviceOrientation.LandscapeRight:
				if (convertCamera.isCameraFront) {
					position2dTransform.localRotation = Quaternion.Euler(0,90,-90);
				}else {
					position2dTransform.localRotation = Quaternion.Euler(-180,90,-90);				
				}
				break;  
			case DeviceOrientation.PortraitUpsideDown:
			position2dTransform.localRotation = Quaternion.Euler(90,90,-90);
			break;        
		}
    }
}
