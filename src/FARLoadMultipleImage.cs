/*
 * Shows a set of pictures from local files on this renderer, one at a time, and lets the user flip
 * through them by swiping or through slideImage. loadPictures starts a coroutine that loads the
 * files in order, shows the first at once and stores its height-to-width ratio in firstScaleH,
 * which then caps the height of every picture shown. Which swipe direction means next or previous
 * depends on the orientation reported by OrientationHandler, and currentPositon wraps around at
 * both ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FARLoadMultipleImage : MonoBehaviour {
    private Renderer textureRenderer;
    private OrientationHandler orientationHandle;
    private Vector2 touchDown, touchUp;
    private int currentPositon;
    private int pictureCount;
    /// <summary>
    /// Height-to-width ratio of the first picture; later pictures are scaled so their height never
    /// exceeds it.
    /// </summary>
    private float firstScaleH;
    [HideInInspector]
    public List<Texture2D> list = new List<Texture2D>();

    void Start() {
        textureRenderer = GetComponent<Renderer>();
        orientationHandle = GameObject.Find("OrientationMannager").GetComponent<OrientationHandler>();
    }

    public void slideImage(string str) {
        // A positive value steps forward, while zero or a negative value steps back; with no
        // pictures loaded pictureCount is 0 and the modulo throws.
        float slideValue = float.Parse(str);
        if(slideValue > 0) {
            currentPositon++;
            currentPositon = currentPositon % pictureCount;
        } else {
            --currentPositon;
            currentPositon += pictureCount;
            currentPositon = currentPositon % pictureCount;
        }
        Texture texture = list[currentPositon];

        Debug.Log(texture.height + "," + texture.width);
        float scaleH = (float)texture.height / texture.width;

        Vector3 scale;
        // A taller picture keeps the first picture's height and narrows to keep its own
        // proportions: with firstScaleH 0.75, a picture 500 wide and 1000 high (ratio 2) gets
        // scale (0.375, 0.75, 1); wider pictures use width 1 and their own ratio.
        if(scaleH > firstScaleH) {
            scale = new Vector3(firstScaleH / scaleH, firstScaleH, 1);
        } else {
            scale = new Vector3(1, scaleH, 1);
        }
        this.transform.localScale = scale;
        textureRenderer.material.SetTexture("_MainTex", texture);
    }
    void loadPictures(string args) {
        StartCoroutine(load(args));
    }
    IEnumerator load(string args) {
        // Arguments take the form basePath#name1,name2; each name is joined to basePath and read
        // as a file URL, one after another.
        string[] strs = args.Split("#".ToCharArray());
        string basePath = strs[0];
        string[] paths = strs[1].Split(",".ToCharArray());
        list.Clear();

        for(var i = 0; i < paths.Length; i++) {
            pictureCount = paths.Length;
            WWW www = new WWW("file://" + basePath + "/" + paths[i]);
            yield return www;
            list.Add(www.texture);
            // Only the first picture sets the ratio, the image target's scale and the displayed
            // texture, and it resets the index to 0.
            if(i == 0 && www.texture != null) {
                float height = www.texture.height;

                float width = www.texture.width;
                firstScaleH = height / width;
                Debug.Log("multiplefirstscale" + firstScaleH);
                GameObject.Find("ImageTarget").SendMessage("setAroScaleH", firstScaleH);
                textureRenderer.material.SetTexture("_MainTex", www.texture);
                this.transform.localScale = new Vector3(1, firstScaleH, 1);
                currentPositon = 0;
            }
            www.Dispose();
        }
        // The message center hears onLoadFinished only after every file has been read.
        GameObject.Find("MessageCenter").SendMessage("onLoadFinished");
    }
    void Update() {
        if(Input.touchCount > 0) {
            Touch touch = Input.touches[0];
            if(touch.phase == TouchPhase.Began) {
                touchDown = touch.position;
            } else if(touch.phase == TouchPhase.Ended) {
                touchUp = touch.position;
                // Swipes are ignored until every picture of the set has loaded.
                if(list.Count < pictureCount) {
                    return;
                }
                // Portrait and upside-down read horizontal travel, landscape reads vertical
                // travel, and opposite orientations swap which sign means next. Travel under 50
                // pixels is ignored; an orientation not listed leaves the index as it is, but the
                // current picture is still applied again.
                switch(orientationHandle.currentAroOrientation) {
                    case DeviceOrientation.Portrait:
                        if(Math.Abs(touchUp.x - touchDown.x) < 50) {
                            return;
                        }
                        if(touchUp.x - touchDown.x > 0) {
                            before();
                        }
                        else {
                            next();
                        }
                        break;
                    case DeviceOrientation.LandscapeLeft:
                        if(Math.Abs(touchUp.y - touchDown.y) < 50) {
                            return;
                        }
                        if(touchUp.y - touchDown.y > 0) {
                            next();
                        }
                        else {
                            before();
                        }
                        break;
                    case DeviceOrientation.LandscapeRight:
                        if(Math.Abs(touchUp.y - touchDown.y) < 50) {
                            return;
                        }
                        if(touchUp.y - touchDown.y > 0) {
                            before();
                        }
                        else {
                            next();
                        }
                        break;
                    case DeviceOrientation.PortraitUpsideDown:
                        if(Math.Abs(touchUp.x - touchDown.x) < 50) {
                            return;
                        }
                        if(touchUp.x - touchDown.x > 0) {
                            next();
                        }
                        else {
                            before();
                        }
                        break;
                }
                // Uses the same fitting rule as slideImage.
                Texture texture = list[currentPositon];
                Debug.Log(texture.height + "," + texture.width);
                float scaleH = (float)texture.height / texture.width;

                Vector3 scale;
                if(scaleH > firstScaleH) {
                    scale = new Vector3(firstScaleH / scaleH, firstScaleH, 1);
                } else {
                    scale = new Vector3(1, scaleH, 1);
                }
                this.transform.localScale = scale;
                textureRenderer.material.SetTexture("_MainTex", texture);

            }
        }
    }
    void before() {
        --currentPositon;
        // Adding pictureCount before the modulo keeps the index non-negative: at 0 with three
        // pictures, 0 - 1 + 3 = 2, wrapping to the last picture.
        currentPositon += pictureCount;
        currentPositon = currentPositon % pictureCount;
    }
    void next() {
        currentPositon++;
        currentPositon = currentPositon % pictureCount;
    }
}
