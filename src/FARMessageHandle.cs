/*
 * Receives string commands, such as gestures and load requests, and drives the content shown under
 * aroNode. Gesture, video and audio commands are forwarded by SendMessage to the object carrying
 * the matching tag and do nothing when there is none. Each load command calls clear, marks
 * isLoaded false, instantiates a prefab under aroNode with the renderers there hidden, hands over
 * the path or text, and records the new object's name in lastShowObjName. Loading ends in
 * onLoadFinished, which sets isLoaded, notifies the Android activity with that name and shows the
 * renderers again, so a load must have set lastShowObjName before it runs.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using AnimatedGifPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FARMessageHandle : MonoBehaviour
{
    public GameObject aroNode;
    public FARTrackingStateController trackingStateController;

    public GameObject singleImagePrefab;
    public GameObject multipleImagePrefab;
    public GameObject gifViewPrefab;
    public GameObject videoPrefab;
    public GameObject dynamic3DPrefab;
    public GameObject static3DPrefab;
    public GameObject textPrefab;
    public GameObject musicPrefab;
    [HideInInspector]
    public bool isLoaded = false;

    /// <summary>
    /// Multiplier applied by FARTrackingStateController.changeImageTargetSize; clear sets it back
    /// to 1.
    /// </summary>
    [HideInInspector]
    public float magnification = 1;

    private string lastShowObjName;

    //3DObj 暂时隐藏标记<-------------------------分割
    private Renderer[] renders;

    [DllImport("__Internal")]
    private static extern void savePhoto (string fullPath);

    [DllImport("__Internal")]
    private static extern void sendMessageToiOS(string lastShownObjName);

    public void rotate(string str)
    {
        GameObject model = GameObject.FindGameObjectWithTag("Model");
        if (model != null)
        {
            model.SendMessage("rotate", str);
        }
    }

    public void pinch(string str)
    {
        GameObject model = GameObject.FindGameObjectWithTag("Model");
        if (model != null)
        {
            model.SendMessage("pinch", str);
        }
    }

    public void move(string str)
    {
        GameObject model = GameObject.FindGameObjectWithTag("Model");
        if (model != null)
        {
            model.SendMessage("move", str);
        }
    }

    public void slideImage(string str)
    {
        Debug.Log("slideImage0");
        GameObject multipleImage = GameObject.FindGameObjectWithTag("MultipleImage");
        if (multipleImage != null)
        {
            Debug.Log("slideImage1");
            multipleImage.SendMessage("slideImage", str);
        }
    }

    public void pause(string str)
    {
        GameObject video = GameObject.FindGameObjectWithTag("Video");
        if (video != null)
        {
            video.SendMessage("pause", str);
        }
    }

    void setMagnification(string magnification)
    {
        // Parses with invariant culture and allows grouping, so '1,500.5' becomes 1500.5; on
        // failure TryParse leaves magnification at 0, and changeImageTargetSize then turns the
        // zero scale into 1.
        float.TryParse(magnification, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out this.magnification);
        trackingStateController.changeImageTargetSize();
    }

    //Load图片
    void onLoadPicture(string path)
    {
        clear();
        isLoaded = false;
        GameObject aro = initARO(singleImagePrefab);
        aro.SendMessage("loadPicture", path);
        lastShowObjName = aro.name;
    }

    //Load多张图片，预留
    void onLoadMultipleImage(string args)
    {
        clear();
        isLoaded = false;
        GameObject aro = initARO(multipleImagePrefab);
        aro.SendMessage("loadPictures", args);
        lastShowObjName = aro.name;
    }

    //Load 3D 视图
    void onLoad3D(string args)
    {
        Debug.Log("Load 3D,args---->" + args);
        clear();
        isLoaded = false;
        // Args read 'model#type#music'; type and music are sent only with exactly three parts, so
        // 'model#type' loads just the model.
        string[] strs = args.Split('#');
        GameObject aro = initARO(dynamic3DPrefab);
        aro.SendMessage("load3D", strs[0]);
        if (strs.Length == 3)
        {
            aro.SendMessage("setType", strs[1]);
            aro.SendMessage("loadMusic", strs[2]);
        }
        lastShowObjName = aro.name;

    }

    //Load Gif图
    void onLoadGif(string path)
    {
        clear();
        isLoaded = false;
        GameObject aro = initARO(gifViewPrefab);
        aro.GetComponent<AnimatedGifPlayer.AnimatedGifPlayer>().FilePath = path;
        aro.GetComponent<AnimatedGifPlayer.AnimatedGifPlayer>().Init();
        lastShowObjName = aro.name;
    }

    //Load视频
    void onLoadVideo(string path)
    {
        clear();
        isLoaded = false;
        GameObject aro = initARO(videoPrefab);

        //获取材质类型，0:透明通道,1:滤色
        string videoType = path.Substring(path.Length - 1, 1);
        //获取真实地址
        string realPath = path.Substring(0, path.Length - 1);
        Debug.Log("videoType:" + videoType);
        Debug.Log("videopath:" + realPath);
        // The last character of path picks the shader and is cut from the real path; e.g.
        // 'clip.mp40' plays 'clip.mp4' with Unlit/Transparent, while any other final character
        // keeps the prefab's shader.
        if (videoType.Equals("0"))
        {
            aro.GetComponent<MeshRenderer>().material.shader = Shader.Find("Unlit/Transparent");
        }
        else if (videoType.Equals("1"))
        {
            aro.GetComponent<MeshRenderer>().material.shader = Shader.Find("VideoShader/FilterfColor");
        }
        aro.GetComponent<VideoPlaybackBehaviour>().m_path = realPath;
        aro.GetComponent<VideoPlaybackBehaviour>().mIsInited = false;
        aro.GetComponent<VideoPlaybackBehaviour>().mInitInProgess = false;
        lastShowObjName = aro.name;
    }
    //Load 静态3D资源 obj
    void onLoadObj(string path)
    {
        clear();
        isLoaded = false;
        GameObject aro = initARO(static3DPrefab);
        aro.GetComponent<FARLoadObj>().load(path);
        lastShowObjName = aro.name;
    }

    //Load text
    void onLoadText(string text)
    {
        clear();
        isLoaded = false;
        GameObject aro = initARO(textPrefab);
        Text txt = aro.transform.GetComponentInChildren<Text>();
        txt.text = text;
        lastShowObjName = aro.name;
        // Text needs no loading, so completion is reported at once.
        onLoadFinished();
    }

    //Load Music
    void onLoadMusic(string args)
    {
        clear();
        isLoaded = false;
        GameObject aro = initARO(musicPrefab);
        // Args read 'music#cover'; the cover is requested only with exactly two parts.
        string[] strs = args.Split('#');
        aro.SendMessage("loadMusic", strs[0]);
        if (strs.Length == 2)
        {
            aro.SendMessage("loadCover", strs[1]);
        }
        lastShowObjName = aro.name;
        // Completion is reported right after the messages are sent, without waiting for any reply.
        onLoadFinished();
    }

    //恢复3D参数
    void reset3D()
    {
        GameObject model = GameObject.FindGameObjectWithTag("Model");
        if (model != null)
        {
            model.SendMessage("reset3D");
        }
    }

    //截屏
    public void takePhoto()
    {
        DateTime dt = DateTime.Now;
        // The name carries a timestamp down to milliseconds, and fullPath joins the persistent
        // data folder with that same name for the Android side.
        string nm = "IMG" + dt.ToString("yyyyMMddHHmmssfff") + ".png";
        string fullPath = Application.persistentDataPath + "/" + nm;
        Application.CaptureScreenshot(nm);
        sendMessageToAndroid("onUnitySaveSnapshot", fullPath);
        Debug.Log("SnapShot fullPath:" + fullPath);
    }

    public void startRecordAudio() {
        
        GameObject model = GameObject.FindGameObjectWithTag("Model");
        if (model != null)
        {
            model.SendMessage("startRecordAudio");
        }
    }
    //停止录音，重新载入音频资源
    public void reloadAudio(string path) {
        GameObject model = GameObject.FindGameObjectWithTag("Model");
        if (model != null)
        {
            model.SendMessage("loadMusic",path);
        }
    }

    //资源加载完毕回调方法
    public void onLoadFinished()
    {

        isLoaded = true;
        // Video content is paused as soon as loading finishes, found again by its recorded name.
        if (lastShowObjName.Contains("Video"))
        {
            GameObject.Find(lastShowObjName).SendMessage("pause", string.Empty);
        }
		sendMessageToAndroid("onUnityLoadFinished",lastShowObjName);

        // Renderers are collected again so anything added under aroNode while loading is shown as
        // well.
        renders = aroNode.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renders)
        {
            r.enabled = true;
        }
    }

    //移除所有资源
    public void clear()
    {
        // Resetting magnification and the tracking controller's height ratio to 1 also rescales
        // the target through setAroScaleH.
        aroNode.transform.localRotation = Quaternion.identity;
        aroNode.transform.localScale = Vector3.one;
        magnification = 1;        
        trackingStateController.setAroScaleH(1);
        // Destroy is deferred to the end of the frame, so childCount does not shrink during the
        // loop and every child is visited.
        for (int i = 0; i < aroNode.transform.childCount; i++)
        {
            Destroy(aroNode.transform.GetChild(i).gameObject);
        }

        Resources.UnloadUnusedAssets();
        Caching.CleanCache();
        System.GC.Collect();
    }

    /// <summary>
    /// 实例化资源对象，因为3D,2D同时预加载，所以把2D对象设为禁用,以保证加载3D时不会受影响2D被隐藏
    /// </summary>
    private GameObject initARO(GameObject prefab)
    {
        // Renderers under aroNode, the new object's included, are disabled here and stay hidden
        // until onLoadFinished enables them.
        GameObject aro = Instantiate(prefab, aroNode.transform);
        aro.transform.localPosition = Vector3.zero;
        aro.transform.localScale = prefab.transform.localScale;
        renders = aroNode.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renders)
        {
            r.enabled = false;
        }
        return aro;
    }

    /// <summary>
    /// Calls the named method with args on the current Android activity, reached through the
    /// UnityPlayer class.
    /// </summary>
    public static void sendMessageToAndroid(string method,params object[] args)
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call(method,args);
    }

    void OnApplicationPause(bool pause)
    {
        // The pause flag is not checked, so content is cleared on both pause and resume.
        clear();
    }

    public void initCloudReco()
    {
		// Reloads the first scene in the build list.
		SceneManager.LoadScene(0);
    }
}
