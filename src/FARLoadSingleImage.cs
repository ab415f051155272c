/*
 * Shows a local image on this object's renderer and stretches the quad to the image's aspect
 * ratio, then tells MessageCenter loading is done and sends that height-to-width ratio to
 * ImageTarget.
 */
using System.Collections;
using UnityEngine;

public class FARLoadSingleImage : MonoBehaviour
{

    void loadPicture(string path)
    {
        StartCoroutine(load(path));
    }

    private IEnumerator load(string path)
    {
        WWW w = new WWW("file://" + path);
        yield return w;
        int height = w.texture.height;
        int width = w.texture.width;
        // For an 800x600 image the ratio is 600/800 = 0.75.
        float scaleH = (float)height / width;

        GetComponent<Renderer>().material.SetTexture("_MainTex", w.texture);
        transform.localScale = new Vector3(1, scaleH, 1);
        GameObject.Find("MessageCenter").SendMessage("onLoadFinished");
		GameObject.Find("ImageTarget").SendMessage("setAroScaleH", scaleH);
    }
}
