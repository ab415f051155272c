/*
 * Receives Vuforia cloud recognition events and passes them to the host app through
 * FARMessageHandle.sendMessageToAndroid, while driving a scan-line object and a message center by
 * SendMessage. Start registers the component with the CloudRecoBehaviour on the same object, after
 * which Vuforia calls the handler methods. A search hit turns cloud recognition off, attaches
 * tracking to ImageTargetTemplate and records the target's size; restartScan and stopScan clear
 * trackables and start or stop the tracker. Update reports the request state only when it changes
 * during scanning.
 */
using UnityEngine;
using Vuforia;
using System.Runtime.InteropServices;

public class FARCloudRecoHandle : MonoBehaviour, ICloudRecoEventHandler {
    private CloudRecoBehaviour mCloudRecoBehaviour;
    private bool mIsScanning;
    private bool isRequesting;
    public GameObject messageCenter;
    public GameObject scanLine;
    public ImageTargetBehaviour ImageTargetTemplate;
    public GameObject arCamera;
    [DllImport("__Internal", EntryPoint = "onUnityTargetFound")]
    private static extern void onUnityTargetFound(string metadata, string uniqueId);
    [DllImport("__Internal", EntryPoint = "sendRequestStatus")]
    private static extern void sendRequestStatus(bool isReq);
    [DllImport("__Internal", EntryPoint = "CloudInitFail")]
    private static extern void CloudInitFail();
    [DllImport("__Internal", EntryPoint = "Cloudinitialized")]
    private static extern void Cloudinitialized();
    [DllImport("__Internal", EntryPoint = "CloudRecoUpdateError")]
    private static extern void CloudRecoUpdateError(string updateError);
    private string mTargetMetadata = string.Empty;
    private string mTargetUniqueId = string.Empty;
    public Vector3 targetSize { get; private set; }

    public void OnInitialized() {    
        FARMessageHandle.sendMessageToAndroid("onUnityInitCloudRecoDone"); 
        Debug.Log("Cloud Reco initialized");
    }

    public void OnInitError(TargetFinder.InitState initError) {        
        FARMessageHandle.sendMessageToAndroid("onUnityInitCloudRecoError",initError.ToString()); 
        Debug.Log("Cloud Reco init error " + initError.ToString());
    }

    public void OnUpdateError(TargetFinder.UpdateState updateError){
        Debug.Log("Cloud Reco update error " + updateError.ToString());
        FARMessageHandle.sendMessageToAndroid("onUnityUpdateCloudRecoError",updateError.ToString());
    }

    public void OnStateChanged(bool scanning) {
        // mIsScanning mirrors Vuforia's scanning state and is what restartScan, stopScan and
        // Update read.
        mIsScanning = scanning;
        if (scanning) {
            // clear all known trackables
            ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            tracker.TargetFinder.ClearTrackables(false);
            scanLine.SendMessage("active");
        }
    }
    public void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult){
        mTargetMetadata = targetSearchResult.MetaData;
        mTargetUniqueId = targetSearchResult.UniqueTargetId;

        // Turning cloud recognition off after a hit stops further searching until restartScan
        // turns it back on.
        mCloudRecoBehaviour.CloudRecoEnabled = false;
        if (ImageTargetTemplate){           
            // enable the new result with the same ImageTargetBehaviour
            ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            // EnableTracking binds the result to the template's GameObject, and the returned
            // behaviour is cast to ImageTargetBehaviour to read the target's size.
            TrackableBehaviour trakable = objectTracker.TargetFinder.EnableTracking(targetSearchResult, ImageTargetTemplate.gameObject);
            targetSize = ((ImageTargetBehaviour)trakable).ImageTarget.GetSize();
            Debug.Log("targetSize" + targetSize);
        }
        FARMessageHandle.sendMessageToAndroid("onUnityTargetFound",mTargetMetadata,mTargetUniqueId);

        scanLine.SendMessage("deactive");
    }

    public string TargetMetadata {
        get {
            return mTargetMetadata;
        }
    }
    public void restartScan() {
        // clear all known trackables
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        tracker.TargetFinder.ClearTrackables(false);
        tracker.Start();
        // Continuous autofocus is requested on each restart; a device that refuses it only gets a
        // log line, and scanning still resumes.
        var success =  Vuforia.CameraDevice.Instance.SetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        if (!success)
        {
            Debug.Log("Failed to set focus mode (unsupported mode).");
        }
        // Cloud recognition is switched back on only when not already scanning.
        if (!mIsScanning) {
            mCloudRecoBehaviour.CloudRecoEnabled = true;
        }
        messageCenter.SendMessage("clear");
        scanLine.SendMessage("active");
    }

    public void stopScan() {
        // clear all known trackables
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        tracker.TargetFinder.ClearTrackables(false);
        tracker.Stop();
        // The target's tracking controller is told directly that its state went from LIMITED to
        // NO_POSE, so its target-lost handling runs even though no tracking event came from
        // Vuforia.
        this.ImageTargetTemplate.gameObject.GetComponent<FARTrackingStateController>().OnTrackableStateChanged(TrackableBehaviour.Status.NO_POSE,TrackableBehaviour.Status.LIMITED);
        if(mIsScanning) {
            mCloudRecoBehaviour.CloudRecoEnabled = false;
        }
        messageCenter.SendMessage("clear");
        scanLine.SendMessage("deactive");
    }
   
    void Start () {
       mCloudRecoBehaviour = GetComponent<CloudRecoBehaviour>();

       if (mCloudRecoBehaviour){
          mCloudRecoBehaviour.RegisterEventHandler(this);
       }
       Screen.fullScreen = false;
       
    }
  void Update(){
        if(mIsScanning){
            ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            if(tracker == null){
                return;
            }
            TargetFinder targetFinder = tracker.TargetFinder;
            if(targetFinder == null){
                return;
            }
            bool requesting = targetFinder.IsRequesting();
            // Only changes are sent, so the host hears once when a request starts and once when it
            // finishes, not every frame; nothing is sent while not scanning.
            if(isRequesting == requesting){
                return;
            }
            isRequesting = requesting;
            FARMessageHandle.sendMessageToAndroid("onUnityScanRequestStateChange",isRequesting); 
        }
   
   }
}
