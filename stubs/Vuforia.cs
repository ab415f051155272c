// Stand-in for Vuforia: the runtime, the camera, the object tracker and the cloud-recognition service.
// Plain: only what src/, player/ and the tests call; the player plays the camera and the cloud with
// See, Track and the pending failures (see README).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public static class VuforiaUnity
    {
        public enum InitError { INIT_SUCCESS, INIT_ERROR }
    }

    /// <summary>
    /// Starts on the first frame that asks for it after a scene has registered for its errors; a
    /// failure set beforehand makes that start fail and is reported to the callbacks.
    /// </summary>
    public class VuforiaRuntime
    {
        public static VuforiaRuntime Instance { get; } = new VuforiaRuntime();
        public VuforiaUnity.InitError? failure;
        Action<VuforiaUnity.InitError> callbacks;
        bool? initialized;

        public bool HasInitialized
        {
            get
            {
                if (initialized == null)
                {
                    initialized = failure == null;
                    if (failure != null) callbacks?.Invoke(failure.Value);
                    failure = null;
                }
                return initialized.Value;
            }
        }

        public void RegisterVuforiaInitErrorCallback(Action<VuforiaUnity.InitError> callback)
        {
            callbacks += callback;
            initialized = null;
        }

        public void UnregisterVuforiaInitErrorCallback(Action<VuforiaUnity.InitError> callback) => callbacks -= callback;
    }

    public class CameraDevice
    {
        public enum CameraDirection { CAMERA_BACK, CAMERA_FRONT }

        public enum FocusMode { FOCUS_MODE_CONTINUOUSAUTO }

        public static CameraDevice Instance { get; } = new CameraDevice();
        public CameraDirection Direction { get; private set; }
        public bool Running { get; private set; }

        public bool Init(CameraDirection cameraDirection)
        {
            Direction = cameraDirection;
            return true;
        }

        public bool Deinit() => true;

        public bool Start() => Running = true;

        public bool Stop()
        {
            Running = false;
            return true;
        }

        public bool SetFocusMode(FocusMode mode) => true;
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NO_POSE, LIMITED, DETECTED, TRACKED, EXTENDED_TRACKED }

        readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
        Status status;

        public string TrackableName => gameObject.name;

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler) => handlers.Add(handler);

        internal void Report(Status newStatus)
        {
            Status previous = status;
            status = newStatus;
            foreach (ITrackableEventHandler h in handlers.ToArray()) h.OnTrackableStateChanged(previous, newStatus);
        }
    }

    public class ImageTarget
    {
        internal Vector3 size;

        public Vector3 GetSize() => size;
    }

    public class ImageTargetBehaviour : TrackableBehaviour
    {
        public ImageTarget ImageTarget { get; } = new ImageTarget();
    }

    public class TrackerManager
    {
        public static TrackerManager Instance { get; } = new TrackerManager();
        readonly ObjectTracker objectTracker = new ObjectTracker();

        public T GetTracker<T>() where T : class => objectTracker as T;
    }

    public class ObjectTracker
    {
        internal bool running;

        public ObjectTracker() { TargetFinder = new TargetFinder(this); }

        public TargetFinder TargetFinder { get; }

        public void Start() => running = true;

        public void Stop() => running = false;
    }

    public class TargetFinder
    {
        public enum InitState { INIT_ERROR }

        public enum UpdateState { UPDATE_ERROR }

        public class TargetSearchResult
        {
            public string MetaData;
            public string UniqueTargetId;
            public Vector3 TargetSize;
        }

        readonly ObjectTracker tracker;
        internal CloudRecoBehaviour cloudReco;
        ImageTargetBehaviour tracked;

        internal TargetFinder(ObjectTracker tracker) { this.tracker = tracker; }

        public bool IsRequesting() => cloudReco && cloudReco.CloudRecoEnabled && tracker.running;

        public void ClearTrackables(bool destroyGameObjects) => tracked = null;

        public TrackableBehaviour EnableTracking(TargetSearchResult result, GameObject gameObject)
        {
            tracked = gameObject.GetComponent<ImageTargetBehaviour>();
            tracked.ImageTarget.size = result.TargetSize;
            return tracked;
        }

        // The player's "lost" and "found": the camera loses the tracked target, or sees it again.
        public void Track(TrackableBehaviour.Status status)
        {
            if (tracked && tracker.running) tracked.Report(status);
        }
    }

    public interface ICloudRecoEventHandler
    {
        void OnInitialized();
        void OnInitError(TargetFinder.InitState initError);
        void OnUpdateError(TargetFinder.UpdateState updateError);
        void OnStateChanged(bool scanning);
        void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult);
    }

    /// <summary>
    /// On its first frame it starts the tracker, reports OnInitialized and turns recognition on, or
    /// reports the pending init failure; every change of CloudRecoEnabled is reported.
    /// </summary>
    public class CloudRecoBehaviour : MonoBehaviour
    {
        public static TargetFinder.InitState? initFailure;
        readonly List<ICloudRecoEventHandler> handlers = new List<ICloudRecoEventHandler>();
        bool recognising, begun;

        static ObjectTracker Tracker => TrackerManager.Instance.GetTracker<ObjectTracker>();

        public void RegisterEventHandler(ICloudRecoEventHandler handler) => handlers.Add(handler);

        public bool CloudRecoEnabled
        {
            get => recognising;
            set
            {
                if (recognising == value) return;
                recognising = value;
                Tracker.TargetFinder.cloudReco = this;
                handlers.ForEach(h => h.OnStateChanged(value));
            }
        }

        void Update()
        {
            if (begun) return;
            begun = true;
            if (initFailure is TargetFinder.InitState failure)
            {
                initFailure = null;
                handlers.ForEach(h => h.OnInitError(failure));
                return;
            }
            Tracker.Start();
            handlers.ForEach(h => h.OnInitialized());
            CloudRecoEnabled = true;
        }

        // The player's "target": while recognition is on, the cloud answers with the result and
        // then the tracker tracks the target.
        public void See(TargetFinder.TargetSearchResult result)
        {
            if (!Tracker.TargetFinder.IsRequesting()) return;
            handlers.ForEach(h => h.OnNewSearchResult(result));
            Tracker.TargetFinder.Track(TrackableBehaviour.Status.TRACKED);
        }

        // The player's "fail update": a cloud update fails.
        public void FailUpdate(TargetFinder.UpdateState state) => handlers.ForEach(h => h.OnUpdateError(state));
    }
}
