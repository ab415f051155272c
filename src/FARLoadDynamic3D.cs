/*
 * Replaces the displayed 3D model with the first GameObject asset of an AssetBundle read from a
 * local path, then tells the message center, the image target and FARAudioAnimationController that
 * loading has finished.
 */
using UnityEngine;
using System.Collections;

public class FARLoadDynamic3D : MonoBehaviour {
    AssetBundle bundle;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    void load3D(string path) {
        Debug.Log("file://" + path);
        // The bundle from an earlier load is unloaded together with its loaded objects before a
        // new one is read.
        if(bundle != null) {
            bundle.Unload(true);
            Debug.Log("Unload");
        }
        StartCoroutine(loadModel("file://" + path));
    }
    IEnumerator loadModel(string path) {
        Debug.Log("loadModel");
        if(this.transform.childCount > 0) {
            // Only the first child is destroyed, so the previous model must be the first child.
            DestroyImmediate(this.transform.GetChild(0).gameObject);
        }
        using(WWW www = new WWW(path)) {
            yield return www;
            bundle = www.assetBundle;
            AssetBundleRequest request = bundle.LoadAllAssetsAsync<GameObject>();
            yield return request.isDone;
            GameObject perfab = request.asset as GameObject;
            GameObject obj = Instantiate(perfab);
            obj.transform.parent = this.gameObject.transform;
            obj.transform.localPosition = perfab.transform.position;
            obj.transform.localRotation = perfab.transform.localRotation;
            obj.transform.localScale = perfab.transform.localScale;
            bundle.Unload(false);
            GameObject.Find("MessageCenter").SendMessage("onLoadFinished");
            GameObject.Find("ImageTarget").SendMessage("setAroScaleH", 1f);
            GetComponent<FARAudioAnimationController>().loadModelFinished();
        }       
    }
}
