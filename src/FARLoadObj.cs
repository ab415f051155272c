/*
 * Loads an OBJ model from a local path and attaches it under this object, scaled to the recognised
 * target. load turns the path into a file URL and starts a coroutine that fetches the OBJ text,
 * then the material library it names from the same folder, then each main texture the materials
 * list, and hands all of it to ObjImporter. The steps run one after another through yield return,
 * so each one sees the result of the one before. onLoaded replaces any earlier model, sizes the
 * new one against the CloudRecognition target and reports completion to MessageCenter.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class FARLoadObj : MonoBehaviour
{
    public FARLoadObj() { }

    //本地得到url
    public void load(string path)
    {
        //获取文件全路径
        string url = "file://" + path;
        //本地获取Obj资源
        StartCoroutine(DownloadAndImportAllInBackground(url));
    }

    /// <summary>
    /// Each step is chained with yield return StartCoroutine, and each download writes its result
    /// through a lambda into the local variables declared here.
    /// </summary>
    private IEnumerator DownloadAndImportAllInBackground(string url)
    {
        //Download the file

        string objString = null;
        string mtlString = null;
        string mtlName = null;
        Hashtable textures = null;
        GameObject importedObject = null;
        //获取obj字符串
        yield return StartCoroutine(DownloadFile(url, (retval) => objString = retval));
        //获取MTL文件名
        mtlName = GetMtlName(objString);
        //获取MTL文件路径
        int sepIndex = url.LastIndexOf("\\") > url.LastIndexOf("/") ? url.LastIndexOf("\\") : url.LastIndexOf("/");
        string mtlPath = url.Substring(0, sepIndex) + "/" + mtlName;
        //获取Mtl字符串
        yield return StartCoroutine(DownloadFile(mtlPath, (retval) => mtlString = retval));


        if (mtlString != null && mtlString.Length > 0)
        {
            string path = url;
            //Get texture paths
            int lastSlash = path.LastIndexOf('/', path.Length - 1);
            // Texture names are appended to the OBJ's folder, trailing slash kept; only '/' is
            // searched for here, unlike the MTL path above.
            if (lastSlash >= 0)
                path = path.Substring(0, lastSlash + 1);
            // Each returned Hashtable describes one material, and only those with a mainTexName
            // key lead to a download.
            Hashtable[] mtls = ObjImporter.ImportMaterialSpecs(mtlString);
            //Download the textures
            for (int i = 0; i < mtls.Length; i++)
            {
                if (mtls[i].ContainsKey("mainTexName"))
                {
                    Texture2D texture = null;
                    string texUrl = path + mtls[i]["mainTexName"];
                    yield return StartCoroutine(DownloadTexture(texUrl, (Texture2D retval) => texture = retval));
                    // Failed downloads come back as null and are left out, so the table is created
                    // only when a texture arrives and stays null if none do.
                    if (texture != null)
                    {
                        if (textures == null)
                            textures = new Hashtable();
                        textures[mtls[i]["mainTexName"]] = texture;
                    }
                }
            }
        }

        // An empty or missing OBJ text skips the import, which leaves importedObject null so
        // onLoaded is not called.
        if (objString != null && objString.Length > 0)
        {
            yield return StartCoroutine(ObjImporter.ImportInBackground(objString, mtlString, textures, (GameObject retval) => importedObject = retval, false, false, true));
        }

        if (importedObject != null)
        {
            onLoaded(importedObject);
        }
    }

    private IEnumerator DownloadFile(string url, Action<string> result)
    {
        Debug.Log("Downloading " + url);
        WWW www = new WWW(url);
        yield return www;

        if (www.error != null)
            Debug.Log(www.error);
        else
            Debug.Log("Downloaded " + www.bytesDownloaded + " bytes");

        result(www.text);

    }

    /// <summary>
    /// Takes the first line starting with mtllib and keeps the file name after the last separator,
    /// e.g. 'mtllib ./mats\a.mtl' gives 'a.mtl'; with no such line the result is an empty string.
    /// </summary>
    private string GetMtlName(string objString)
    {
        StringReader reader = new StringReader(objString);
        string line = reader.ReadLine();
        string retMtlstr = string.Empty;
        while (line != null)
        {
            if (line.StartsWith("mtllib"))
            {
                retMtlstr = line.Replace("mtllib", string.Empty).Trim();
                int sepIndex = retMtlstr.LastIndexOf("\\") > retMtlstr.LastIndexOf("/") ? retMtlstr.LastIndexOf("\\") : retMtlstr.LastIndexOf("/");
                retMtlstr = retMtlstr.Substring(sepIndex + 1);
                Debug.Log("retMtlstr " + retMtlstr);
                reader.Dispose();
                break;
            }

            line = reader.ReadLine();
        }

        return retMtlstr;

    }

    /// <summary>
    /// Unlike DownloadFile, this reports null on error so the caller can skip the texture.
    /// </summary>
    private IEnumerator DownloadTexture(string url, Action<Texture2D> result)
    {
        Debug.Log("Downloading " + url);
        WWW www = new WWW(url);
        yield return www;

        if (www.error != null)
            Debug.Log(www.error);
        else
            Debug.Log("Downloaded " + www.bytesDownloaded + " bytes");

        result(www.error == null ? www.texture : null);
    }

    public void onLoaded(GameObject obj)
    {
        //先清空子物体
        if (transform.childCount > 0)
        {
            // Only the first child is destroyed, and at once, so it is gone before the new model
            // is parented and measured; the calls after it ask Unity and the runtime to free
            // unused memory.
            DestroyImmediate(transform.GetChild(0).gameObject);
            Resources.UnloadUnusedAssets();
            Caching.CleanCache();
            GC.Collect();
        }
        obj.transform.parent = transform;
        obj.transform.localPosition = gameObject.transform.localPosition;
        obj.transform.localRotation = Quaternion.Euler(-90f, 0, -180);
        obj.transform.localScale = Vector3.one;
        //计算包围盒         
        Vector3 objBounds;
        // A model without children carries its own MeshFilter; otherwise the first MeshFilter
        // found among its children gives the size.
        if (obj.transform.childCount == 0)
        {
            objBounds = obj.GetComponent<MeshFilter>().mesh.bounds.size;
        }
        else {
            objBounds = obj.GetComponentInChildren<MeshFilter>().mesh.bounds.size;
        }

        float objMax = Mathf.Max(objBounds.x, objBounds.y, objBounds.z);
        Debug.Log("obj max=" + objMax);
        float markSize = 1.0f;
        //获取识别图大小
        Vector3 sizeMark = GameObject.Find("CloudRecognition").GetComponent<FARCloudRecoHandle>().targetSize;
        markSize = Mathf.Min(sizeMark.x, sizeMark.y);
        Debug.Log("taget min= " + markSize);
        Debug.Log("sizeMark= " + sizeMark);
        // Halving and dividing by 120 turns the target's smaller side into the size for the
        // model's largest side; e.g. targetSize (240, 360) gives 240/2/120 = 1, and a model 4
        // units across gets scale 0.25. A zero target size falls back to 1.
        markSize = markSize / 2 / 120;
        markSize=markSize == 0 ? 1 : markSize;
        float scale = markSize / objMax;
        obj.transform.localScale = new Vector3(scale, scale, scale);
        GameObject.Find("MessageCenter").SendMessage("onLoadFinished");
    }
}
