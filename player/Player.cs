// The start: does the host's part. It builds the scene and the prefabs as the engine would load them,
// registers that as scene 0, and plays the phone app and the camera from standard input, a line a step
// (see README). Callbacks to the host go to standard output, Debug.Log to standard error.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using cn.sharerec;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;

public static class Player
{
    /// <summary>
    /// Reads until standard input closes; Start must come first, since Step looks up objects in the
    /// scene it builds.
    /// </summary>
    public static void Main()
    {
        Start();
        for (string line; (line = Console.ReadLine()) != null;) Step(line);
    }

    /// <summary>
    /// CreateDirectory returns the existing folder when there is one, so files from an earlier run
    /// stay in place. LoadScene(0) kills every root and then runs BuildScene. The second of frames
    /// that follows gives each new component its Start and lets coroutines advance before the first
    /// command.
    /// </summary>
    public static void Start()
    {
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ar-viewer")).FullName;
        SceneManager.scenes.Clear();
        SceneManager.scenes.Add(BuildScene);
        SceneManager.LoadScene(0);
        Frames(1);
    }

    // One input line, then one second of frames.
    public static void Step(string line)
    {
        // The split stops at three words and the third keeps its spaces, so "MessageCenter
        // onMessage a b c" gives the message argument "a b c" in the default case.
        string[] words = line.Split(' ', 3);
        TargetFinder finder = TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder;
        // This is a lambda so that only the commands that need it search the scene. If no object
        // has that name, Find gives null and the call throws into the catch below.
        Func<CloudRecoBehaviour> cloudReco = () => GameObject.Find("CloudRecognition").GetComponent<CloudRecoBehaviour>();
        try
        {
            switch (words[0])
            {
                case "touch":
                    // Each word after "touch" is one frame; "/" separates fingers and "," the
                    // coordinates. So "touch 100,200 150,200/300,400" is a frame with one finger,
                    // then a frame with two.
                    string[] points = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
                    for (int i = 0; i < points.Length; i++)
                    {
                        // Every finger in a frame shares one phase: the first frame is Began, the
                        // last Ended, the rest Moved. A single frame is only Began, with no Ended.
                        TouchPhase phase = i == 0 ? TouchPhase.Began : i == points.Length - 1 ? TouchPhase.Ended : TouchPhase.Moved;
                        // Each frame advances time by deltaTime, and Input works out the axis from
                        // the first finger's move since the previous frame.
                        World.Frame(points[i].Split('/').Select(p => p.Split(','))
                            .Select(xy => new Touch { position = new Vector2(Number(xy[0]), Number(xy[1])), phase = phase }).ToArray());
                    }
                    break;
                case "target":
                    // The line is split on every space ("target META ID WIDTH HEIGHT"), so the
                    // metadata and id cannot hold spaces; the size gets z 0.
                    string[] t = line.Split(' ');
                    cloudReco().See(new TargetFinder.TargetSearchResult
                    {
                        MetaData = t[1], UniqueTargetId = t[2], TargetSize = new Vector3(Number(t[3]), Number(t[4]), 0)
                    });
                    break;
                case "lost": finder.Track(TrackableBehaviour.Status.NO_POSE); break;
                case "found": finder.Track(TrackableBehaviour.Status.TRACKED); break;
                // Calls OnApplicationPause with true or false on every component in the scene.
                case "background": World.Pause(true); break;
                case "foreground": World.Pause(false); break;
                // The three fail forms set the error that is reported next. The name must match an
                // enum member exactly, or Enum.Parse throws; a bare "fail" throws on words[1].
                // Both are logged below.
                case "fail" when words[1] == "vuforia": VuforiaRuntime.Instance.failure = Enum.Parse<VuforiaUnity.InitError>(words[2]); break;
                case "fail" when words[1] == "cloud": CloudRecoBehaviour.initFailure = Enum.Parse<TargetFinder.InitState>(words[2]); break;
                case "fail" when words[1] == "update": cloudReco().FailUpdate(Enum.Parse<TargetFinder.UpdateState>(words[2])); break;
                // Find takes the first Slider in scene order. The setter tells its listeners only
                // when the value changes, so repeating a value does nothing.
                case "slide": GameObject.Find("Slider").GetComponent<Slider>().value = Number(words[1]); break;
                // "wait 2.5" runs round(2.5 / deltaTime) = 75 frames at 30 a second, and then the
                // usual second follows.
                case "wait": Frames(Number(words[1])); break;
                // Prints every root and its subtree, depth first, to standard output; prefabs are
                // not in the scene, so they are left out.
                case "dump": World.Scene().Where(g => g.transform.parent == null).ToList().ForEach(g => Dump(g.transform, "")); break;
                // "Name Method arg" sends Method to every component of the first object named
                // Name, with the argument or an empty string. A missing name gives null and a
                // NullReferenceException.
                default: GameObject.Find(words[0]).SendMessage(words[1], words.Length > 2 ? words[2] : string.Empty); break;
            }
        }
        catch (Exception e)
        {
            // Errors go to standard error so that standard output holds only host callbacks and
            // dumps; the step still runs its second of frames.
            Console.Error.WriteLine(e);
        }
        Frames(1);
    }

    /// <summary>
    /// Invariant culture, so "1.5" parses the same under any locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static void Frames(float seconds)
    {
        // At 30 frames a second, 1 gives 30 frames, and zero or a negative time gives none;
        // Math.Round sends a half to the even count.
        for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) World.Frame();
    }

    /// <summary>
    /// Writes one line per object: its name and local pose as the vector types format them, then
    /// what its renderer, audio source or text shows. Children follow, indented two more spaces.
    /// </summary>
    static void Dump(Transform t, string indent)
    {
        GameObject g = t.gameObject;
        string line = indent + g.name + " " + t.localPosition + " " + t.localRotation + " " + t.localScale;
        Renderer r = g.GetComponent<Renderer>();
        // "on" or "off" for the renderer, then the main texture's size when the material has one.
        if (r != null) line += (r.enabled ? " on" : " off") + (r.material.mainTexture is Texture x ? $" {x.width}x{x.height}" : "");
        AudioSource a = g.GetComponent<AudioSource>();
        // A missing clip leaves the length blank, and the invariant format keeps a dot as the
        // decimal point.
        if (a != null) line += FormattableString.Invariant($" clip {a.clip?.length:F2} at {a.time:F2}") + (a.isPlaying ? " playing" : " paused");
        Text text = g.GetComponent<Text>();
        if (text != null) line += " \"" + text.text + "\"";
        Console.WriteLine(line);
        for (int i = 0; i < t.childCount; i++) Dump(t.GetChild(i), indent + "  ");
    }

    // The scene and its prefabs, named and wired as the scripts look them up.
    static void BuildScene()
    {
        // Objects made with no parent are scene roots; Find and the frame loop walk the roots and
        // their children.
        GameObject camera = Make("ARCamera", null, typeof(Camera), typeof(FARConvertCamera), typeof(FARVuforiaInitEvent));
        // Camera.main finds the camera by this tag.
        camera.tag = "MainCamera";
        camera.GetComponent<Camera>().fieldOfView = 60;
        GameObject position2D = Make("Position2D", camera.transform);
        GameObject scanLine = Make("ScanLine", camera.transform, typeof(MeshRenderer), typeof(FARScanLine));
        GameObject target = Make("ImageTarget", null, typeof(ImageTargetBehaviour), typeof(FARTrackingStateController));
        GameObject aroNode = Make("aroNode", target.transform);
        GameObject cloud = Make("CloudRecognition", null, typeof(CloudRecoBehaviour), typeof(FARCloudRecoHandle));
        GameObject messageCenter = Make("MessageCenter", null, typeof(FARMessageHandle));
        GameObject orientationObject = Make("OrientationMannager", null, typeof(OrientationHandler));
        GameObject animationsObject = Make("AnimationsManager", null, typeof(AnimationsManager));
        Make("ShareREC", null, typeof(ShareREC), typeof(FARShareRecHandler));
        Make("MeshRendererExample", null, typeof(MeshRenderer), typeof(MeshRendererExample));

        // The references between objects are set by hand below, once every object exists, since
        // several of them point at one another.
        var convert = camera.GetComponent<FARConvertCamera>();
        var tracking = target.GetComponent<FARTrackingStateController>();
        var cloudHandle = cloud.GetComponent<FARCloudRecoHandle>();
        var messages = messageCenter.GetComponent<FARMessageHandle>();
        var orientation = orientationObject.GetComponent<OrientationHandler>();
        var animations = animationsObject.GetComponent<AnimationsManager>();

        convert.aroNode = aroNode;
        convert.trackingState = tracking;
        convert.animationManager = animations;
        convert.orientation = orientation;

        tracking.cloudRecoHandler = cloudHandle;
        tracking.messageHandler = messages;
        tracking.convertCamera = convert;
        tracking.orientationHandle = orientation;
        tracking.animationManager = animations;
        tracking.aroNode = aroNode;
        tracking.arCamera = camera;

        cloudHandle.messageCenter = messageCenter;
        cloudHandle.scanLine = scanLine;
        cloudHandle.ImageTargetTemplate = target.GetComponent<ImageTargetBehaviour>();
        cloudHandle.arCamera = camera;

        messages.aroNode = aroNode;
        messages.trackingStateController = tracking;
        // Templates stay outside the scene until instantiated. Instantiate copies the tag and
        // public fields, so instances can be found with FindGameObjectWithTag.
        messages.singleImagePrefab = Prefab("SingleImage", "Untagged", typeof(MeshRenderer), typeof(FARLoadSingleImage));
        messages.multipleImagePrefab = Prefab("MultipleImage", "MultipleImage", typeof(MeshRenderer), typeof(FARLoadMultipleImage));
        messages.gifViewPrefab = Prefab("Gif", "Untagged", typeof(MeshRenderer), typeof(AnimatedGifPlayer.AnimatedGifPlayer));
        messages.videoPrefab = Prefab("Video", "Video", typeof(MeshRenderer), typeof(VideoPlaybackBehaviour), typeof(FARPauseVideo));
        messages.dynamic3DPrefab = Prefab("Dynamic3D", "Model", typeof(AudioSource), typeof(FARLoadDynamic3D),
            typeof(FARAudioAnimationController), typeof(FAR3DInteraction));
        messages.static3DPrefab = Prefab("Static3D", "Model", typeof(FARLoadObj), typeof(FAR3DInteraction));
        messages.textPrefab = Prefab("Text", "Untagged");
        // Make puts the child among the roots; setting its parent then moves it under the prefab,
        // which keeps it out of the scene along with the prefab.
        Make("Text", messages.textPrefab.transform, typeof(Text));
        GameObject music = messages.musicPrefab = Prefab("Music", "Untagged", typeof(AudioSource), typeof(FARLoadMusic));
        Make("Image", music.transform, typeof(RawImage));
        Make("Slider", music.transform, typeof(Slider));
        Make("CurrentTime", music.transform, typeof(Text));
        Make("MaxTime", music.transform, typeof(Text));
        // A Button object holding a Text child.
        Make("Text", Make("Button", music.transform).transform, typeof(Text));

        orientation.aroNodeTransform = aroNode.transform;
        orientation.position2dTransform = position2D.transform;
        orientation.trckingController = tracking;
        orientation.convertCamera = convert;
        orientation.animationManager = animations;

        animations.overlayPosition = position2D.transform;
        animations.imageTarget = target;
        animations.aroNodeTransform = aroNode.transform;
        animations.orientationHandle = orientation;
        animations.arCameraTransform = camera.transform;
        animations.convertCamera = convert;
    }

    /// <summary>
    /// Components are added in the order given, and GetComponent returns the first that matches.
    /// None of them gets Start until the next frame.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.parent = parent;
        foreach (Type type in components) g.AddComponent(type);
        return g;
    }

    /// <summary>
    /// Like Make, but the object is left out of the scene's roots and is given a tag.
    /// </summary>
    static GameObject Prefab(string name, string tag, params Type[] components)
    {
        GameObject prefab = World.Prefab(name);
        prefab.tag = tag;
        foreach (Type type in components) prefab.AddComponent(type);
        return prefab;
    }
}
