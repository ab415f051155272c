/*
 * Lets the user turn, scale and move the object this component sits on, either from touch gestures
 * read each frame in Update or from string commands (rotate, pinch, move) whose numbers use
 * invariant-culture format. Rotation and movement follow the AR camera's up and right axes, and
 * the camera's isCameraFront flag inverts vertical input. The gesture picked from the first finger
 * movement stays locked until every finger lifts, so a rotation cannot turn into a pinch mid-touch
 * or the other way round. Moving is refused while the image target reports tracking, and reset3D
 * returns the transform, animations and audio to their start.
 */
using UnityEngine;
using System;
using System.Globalization;

public class FAR3DInteraction : MonoBehaviour {  
    private FARConvertCamera convertCamera;
    private OrientationHandler orientationHandle;
    private FARTrackingStateController trackingState;
    private float x;
    private float y;
    private Vector2 touchDown;
    private Vector2 touchDown2Finger1;
    private Vector2 touchDown2Finger2;
    private float lastScale;
    /// <summary>
    /// Holds the gesture chosen once fingers have travelled far enough; Update sets it back to NONE
    /// only when no finger is touching.
    /// </summary>
    private GestureTpye gestureTpye;
    private Vector2 touchDown2FingerCenter;
    private Vector2 touchDown2FingerCenterLast;
    private float rotateSpeed = 1f;
    private float moveSpeed = 0.5f;
    private float scaleSpeed = 0.001f;
    enum GestureTpye {
        NONE,
        ROTATE,
        PINCH,
        MOVE,
    }
    /// <summary>
    /// The helpers are found by object name, so the scene needs objects named ARCamera,
    /// OrientationMannager and ImageTarget carrying these components; if one is missing, Find
    /// returns null and the GetComponent call throws.
    /// </summary>
    void Start() {
        convertCamera = GameObject.Find("ARCamera").GetComponent<FARConvertCamera>();
        orientationHandle = GameObject.Find("OrientationMannager").GetComponent<OrientationHandler>();
        trackingState = GameObject.Find("ImageTarget").GetComponent<FARTrackingStateController>();
    }
    public void rotate(string str) {
        Debug.Log("=======rotate");
        // Expects "dx,dy", each scaled by 0.8, and only the larger axis is applied: "3,1" gives x
        // 2.4 and y 0.8, so the object turns 2.4 degrees about the camera's up axis.
        string[] strs = str.Split(",".ToCharArray());
        float x = float.Parse(strs[0], CultureInfo.InvariantCulture) * 0.8f;
        float y = float.Parse(strs[1], CultureInfo.InvariantCulture) * 0.8f;
        if(Mathf.Abs(x) > Mathf.Abs(y)) {
            this.transform.Rotate(convertCamera.transform.up * x, Space.World);
        } else {
            this.transform.Rotate(convertCamera.transform.right * -y, Space.World);
        }

    }
    public void pinch(string s) {
        Debug.Log("=======pinch");
        // Multiplies the current scale by the parsed factor, so "1.1" enlarges by 10% and repeated
        // calls compound; no lower bound is applied here.
        float pinchScale = float.Parse(s, CultureInfo.InvariantCulture);
        Debug.Log("pinchScale=" + pinchScale);
        float scaleX = this.transform.localScale.x;
        float scaleY = this.transform.localScale.y;
        float scaleZ = this.transform.localScale.z;
        this.transform.localScale = new Vector3(scaleX * pinchScale, scaleY * pinchScale, scaleZ * pinchScale);
    }
    public void move(string str) {
        // Translation is skipped while the image target is tracked, which matches the touch path
        // refusing MOVE in that state.
        if(trackingState.isTracking){
            return;
        }
        Debug.Log("=======move");
        string[] strs = str.Split(",".ToCharArray());
        float x = float.Parse(strs[0], CultureInfo.InvariantCulture);
        float y = float.Parse(strs[1], CultureInfo.InvariantCulture);
        
        // Positive y moves the object along the camera's down direction and positive x along its
        // right, each multiplied by moveSpeed (0.5).
        this.transform.Translate(convertCamera.transform.up * -y * moveSpeed, Space.World);
        this.transform.Translate(convertCamera.transform.right * x * moveSpeed, Space.World);
    }
    void Update() {
        if(Input.touchCount == 0) {
            gestureTpye = GestureTpye.NONE;
        }
        if(Input.touchCount == 1) {
            // Lifting one finger from a two-finger pinch or move leaves a single touch, and
            // returning here keeps that finger from starting a rotation.
            if(gestureTpye == GestureTpye.PINCH || gestureTpye == GestureTpye.MOVE) {
                return;
            }
            if(Input.GetTouch(0).phase == TouchPhase.Began) {
                touchDown = Input.GetTouch(0).position;

            } else if(Input.GetTouch(0).phase == TouchPhase.Moved) {
                // Rotation happens only on frames where the finger is more than 30 pixels from
                // where it touched down; nearer frames do nothing, which filters out jitter.
                if(Vector2.Distance(Input.GetTouch(0).position, touchDown) > 30) {
                    gestureTpye = GestureTpye.ROTATE;
                } else {
                    return;
                }
                x = Input.GetAxis("Mouse X") * rotateSpeed;
                y = Input.GetAxis("Mouse Y") * rotateSpeed;
                // With the front camera the vertical delta is inverted, and the larger delta picks
                // a single axis, so horizontal drags turn the object about the camera's up axis
                // with the sign reversed.
                y = convertCamera.isCameraFront ? -y : y;
                if(Math.Abs(x) > Math.Abs(y)) {
                    this.transform.Rotate(convertCamera.transform.up * -x, Space.World);
                } else {
                    this.transform.Rotate(convertCamera.transform.right * y, Space.World);
                }
            }
        }
        if(Input.touchCount == 2) {
            // Once a one-finger rotation has started, a second finger does nothing until every
            // finger lifts.
            if(gestureTpye == GestureTpye.ROTATE) {
                return;
            }
            // The second finger's touch-down records both positions, their midpoint and the
            // current x scale, and all later pinch and move math measures from these.
            if(Input.GetTouch(1).phase == TouchPhase.Began) {
                touchDown2Finger1 = Input.GetTouch(0).position;
                touchDown2Finger2 = Input.GetTouch(1).position;
                touchDown2FingerCenter = getCenter(touchDown2Finger1, touchDown2Finger2);
                touchDown2FingerCenterLast = touchDown2FingerCenter;
                lastScale = this.transform.localScale.x;
            }
            if(Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved) {
                if(gestureTpye == GestureTpye.NONE) {
                    // Pinch is tested first, so a change of more than 40 pixels in finger spacing
                    // wins over a midpoint shift of more than 20 pixels.
                    if(Mathf.Abs(Vector2.Distance(Input.GetTouch(1).position, Input.GetTouch(0).position) - Vector2.Distance(touchDown2Finger2, touchDown2Finger1)) > 40) {
                        gestureTpye = GestureTpye.PINCH;
                    } else if(Vector2.Distance(getCenter(Input.GetTouch(1).position, Input.GetTouch(0).position), touchDown2FingerCenter) > 20) {
                        // While the target is tracked the gesture stays NONE, so the same test
                        // runs again on later frames.
                        if(trackingState.isTracking) {
                            return;
                        }
                        gestureTpye = GestureTpye.MOVE;
                    } else {
                        return;
                    }
                }
                if(gestureTpye == GestureTpye.PINCH) {
                    // Scale is absolute from the touch-down scale, not incremental: fingers
                    // spreading from 200 to 500 pixels apart give p 300, and from lastScale 1 that
                    // makes s 1.3; closing by more than 990 pixels would fall below 0.01 and is
                    // clamped.
                    float p = Vector2.Distance(Input.GetTouch(1).position, Input.GetTouch(0).position) - Vector2.Distance(touchDown2Finger2, touchDown2Finger1);
                    float s = lastScale + p * scaleSpeed;
                    s = s < 0.01f ? 0.01f : s;
                    // All three axes get the same value, so any non-uniform scale is lost.
                    this.transform.localScale = new Vector3(s, s, s);
                }
                if(gestureTpye == GestureTpye.MOVE) {
                    // Movement uses the midpoint's change since the previous frame, and the new
                    // midpoint is stored at the end so deltas do not pile up.
                    float movex = getCenter(Input.GetTouch(1).position, Input.GetTouch(0).position).x - touchDown2FingerCenterLast.x;
                    float movey = getCenter(Input.GetTouch(1).position, Input.GetTouch(0).position).y - touchDown2FingerCenterLast.y;
                    movey = convertCamera.isCameraFront ? -movey : movey;
                    this.transform.Translate(convertCamera.transform.up * movey * moveSpeed, Space.World);
                    this.transform.Translate(convertCamera.transform.right * movex * moveSpeed, Space.World);
                    touchDown2FingerCenterLast = getCenter(Input.GetTouch(1).position, Input.GetTouch(0).position);
                }
            }
        }
    }
    private Vector2 getCenter(Vector2 touchDown2Finger1, Vector2 touchDown2Finger2) {
        float centerx = Mathf.Abs(touchDown2Finger2.x + touchDown2Finger1.x) / 2;
        float centery = Mathf.Abs(touchDown2Finger2.y + touchDown2Finger1.y) / 2;
        return new Vector2(centerx, centery);
    }
    public void reset3D() {
        this.transform.localPosition = Vector3.zero;
        this.transform.localScale = Vector3.one;
        this.transform.localRotation = Quaternion.identity;
        Animator[] animators = this.GetComponentsInChildren<Animator>();
        if(animators != null && animators.Length > 0) {
            foreach(var animator in animators) {
                if(null != animator) {
                    // Each Animator gets the reset trigger and is replayed from normalized time 0.
                    animator.SetTrigger("reset");
                    animator.Play(0, -1, 0f);
                }
            }
        }
        Animation[] animations = this.GetComponentsInChildren<Animation>();
        if(animations != null && animations.Length > 0) {
            foreach(Animation anim in animations) {
                if(null != anim) {                  
                    anim.Stop();
                    anim.Play();
                }
            }
        }
        AudioSource[] audios = this.GetComponentsInChildren<AudioSource>();
        if(audios != null && audios.Length > 0) {
            foreach(AudioSource audio in audios) {
                // Every audio source is rewound; sources not set to play on awake are also paused,
                // while play-on-awake ones keep playing from the start.
                audio.time = 0;
                if(!audio.playOnAwake) {
                    audio.Pause();
                }
            }
        }
    }
}
