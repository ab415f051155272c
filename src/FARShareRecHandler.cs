/*
 * Bridges ShareREC screen recording to the Android activity: it sets the cache folder, starts and
 * stops recording, and reports a start, a failed start and the recorded file's path by calling
 * activity methods by name.
 */
using UnityEngine;
using cn.sharerec;

public class FARShareRecHandler : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	// Update is called once per frame
	void Update () {
		
	}
		
	public void setVideoSavePath(string path){
		ShareREC share = GetComponent<ShareREC> ();
		share.CacheFolder = path;
		// The folder is set both on this object's ShareREC component and through ShareRECImpl.
		ShareRECImpl.SetCacheFolder (path);
	}

	//开始录制视频
	public void startRecorderView(){
		if (ShareREC.IsAvailable ()) {
			// The handler is registered before StartRecorder so the start callback reaches
			// onRecorderStarted.
			ShareREC.OnRecorderStartedHandler = new ShareREC.OnRecorderStarted(this.onRecorderStarted);
			ShareREC.StartRecorder();
		}else {
			sendMessageToAndroid("onUnityStartRecorderError");
		}

	}

	//停止
	public void stopRecorderView(){
		ShareREC.OnRecorderStoppedHandler = new ShareREC.OnRecorderStopped(OnRecorderStopped);
		ShareREC.StopRecorder();
	}

	public void onRecorderStarted () {
		sendMessageToAndroid("onUnityRecorderStarted");
	}

	/**
    * 录制已停止
    * 
    * 视频录制停止时的回调函数
    */
	public void OnRecorderStopped () {
		long[] ids= ShareREC.ListLocalVideos();
		// The path of the last id in the list is reported; with no local videos nothing is sent.
		if (ids.Length > 0){
			string path=ShareREC.GetLocalVideoPath(ids[ids.Length-1]);
			sendMessageToAndroid("onUnityRecorderPath",path);
		}
	}

	private void sendMessageToAndroid(string method,params object[] args){
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call(method,args);
	}

}
