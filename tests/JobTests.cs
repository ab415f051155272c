using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

/// <summary>
/// One test a job, through the player's scene as the host drives it.
/// </summary>
public class JobTests : SceneTest
{
    [Fact]
    public void VuforiaStartIsReportedOnceAndAStartErrorByName()
    {
        Play("wait 1");
        // After one frame the start callback must occur exactly once among all recorded lines, not
        // merely be present.
        Assert.Single(callbacks.ToString().Split('\n'), l => l == "onUnityInitVuforiaDone");
        // VuforiaRuntime only re-evaluates HasInitialized after a callback registration resets it,
        // so the pending INIT_ERROR is expected to surface through the reload that initCloudReco
        // triggers, in place of the success line.
        string failed = Play("fail vuforia INIT_ERROR", "MessageCenter initCloudReco");
        Assert.Contains("onUnityInitVuforiaError INIT_ERROR", failed);
        Assert.DoesNotContain("onUnityInitVuforiaDone", failed);
    }

    [Fact]
    public void CloudRecognitionScansMatchesStopsAndRestarts()
    {
        Renderer scanLine = Find("ScanLine").GetComponent<Renderer>();
        // CloudRecoBehaviour's first Update reports OnInitialized and then sets CloudRecoEnabled,
        // which fires OnStateChanged(true), so the two lines appear adjacent in that order.
        Assert.Contains("onUnityInitCloudRecoDone\nonUnityScanRequestStateChange True", callbacks.ToString());
        Assert.True(scanLine.enabled);
        // The command carries name, id, width and height; "poster 42 200 100" is expected to
        // report the name and id and to store (200, 100, 0) as the target size.
        Assert.Contains("onUnityTargetFound poster 42", Play("target poster 42 200 100"));
        Assert.False(scanLine.enabled);
        Assert.Equal(new Vector3(200, 100, 0), Find("CloudRecognition").GetComponent<FARCloudRecoHandle>().targetSize);
        Play("CloudRecognition stopScan");
        // Once scanning is stopped, TargetFinder.IsRequesting is false, so See returns before any
        // handler runs and nothing is reported.
        Assert.Empty(Play("target other 7 10 10"));
        Play("CloudRecognition restartScan");
        Assert.True(scanLine.enabled);
        Assert.Contains("onUnityTargetFound other 7", Play("target other 7 10 10"));
        Assert.Contains("onUnityUpdateCloudRecoError UPDATE_ERROR", Play("fail update UPDATE_ERROR"));
        // "fail cloud" leaves an init failure pending; the reloaded scene's CloudRecoBehaviour
        // reports OnInitError on its first frame and never reaches OnInitialized.
        string reloaded = Play("fail cloud INIT_ERROR", "MessageCenter initCloudReco");
        Assert.Contains("onUnityInitCloudRecoError INIT_ERROR", reloaded);
        Assert.DoesNotContain("onUnityInitCloudRecoDone", reloaded);
    }

    [Fact]
    public void FoundSizesTheTargetToTheContentAndLostMovesItToTheOverlay()
    {
        // The picture is 800x600, a height-to-width ratio of 0.75, so the expected scale for the
        // 200x100 target is 100 / 0.75 ≈ 133.333.
        Play("target poster 42 200 100", "MessageCenter onLoadPicture " + Png("a.png", 800, 600));
        Assert.Equal(100 / 0.75f, Find("ImageTarget").localScale.x, 3);
        Assert.True(Vector3.Distance(Find("aroNode").position, Vector3.zero) < 0.01f);
        // TargetFinder.Track only reports while a target is tracked and the tracker runs, so this
        // "lost" counts only because of the earlier "target".
        Play("lost");
        Assert.True(Find("Position2D").localPosition.z > 1);
        Assert.True(Vector3.Distance(Find("aroNode").position, Find("Position2D").position) < 0.01f);
        Play("found");
        Assert.True(Vector3.Distance(Find("aroNode").position, Vector3.zero) < 0.01f);
        Play("lost");
        // The target is moved and turned while lost, so the next "found" must follow it: the
        // content lands on the new position and keeps no local rotation of its own.
        Find("ImageTarget").position = new Vector3(10, 0, 300);
        Find("ImageTarget").rotation = Quaternion.Euler(0, 30, 0);
        Play("found");
        Assert.True(Vector3.Distance(Find("aroNode").position, Find("ImageTarget").position) < 0.01f);
        Assert.True(Quaternion.Angle(Quaternion.identity, Find("aroNode").localRotation) < 0.1f);
    }

    [Fact]
    public void PictureLoadsOnAQuadOfItsShape()
    {
        Assert.Contains("onUnityLoadFinished SingleImage(Clone)", Play("MessageCenter onLoadPicture " + Png("a.png", 800, 600)));
        Transform quad = Find("SingleImage(Clone)");
        // An 800x600 picture gives the quad a height scale of 600 / 800 = 0.75.
        Assert.Equal(0.75f, quad.localScale.y);
        Assert.True(quad.GetComponent<Renderer>().enabled);
        Assert.Equal(800, quad.GetComponent<Renderer>().material.mainTexture.width);
    }

    [Fact]
    public void GallerySlidesAndSwipes()
    {
        Png("a.png", 100, 100); Png("b.png", 100, 50); Png("c.png", 100, 80);
        // The gallery command is a folder, then '#', then comma-separated file names, whose
        // heights 100, 50 and 80 identify which picture is shown.
        Assert.Contains("onUnityLoadFinished MultipleImage(Clone)", Play($"MessageCenter onLoadMultipleImage {dir}#a.png,b.png,c.png"));
        Material shown = Find("MultipleImage(Clone)").GetComponent<Renderer>().material;
        Play("MessageCenter slideImage 1");
        Assert.Equal(50, shown.mainTexture.height);
        // A swipe from x 700 to 300 advances from b (height 50) to c (80); the reverse swipe at
        // 345 goes back to b.
        Play("touch 700,900 300,900");
        Assert.Equal(80, shown.mainTexture.height);
        Play("touch 300,900 700,900");
        Assert.Equal(50, shown.mainTexture.height);
    }

    [Fact]
    public void GifLoadsAndIsShown()
    {
        Assert.Contains("onUnityLoadFinished Gif(Clone)", Play("MessageCenter onLoadGif " + Gif()));
        Renderer renderer = Find("Gif(Clone)").GetComponent<Renderer>();
        Assert.True(renderer.enabled);
        Assert.Equal(1, renderer.material.mainTexture.width);
    }

    [Fact]
    public void VideoLoadsPausedAndTogglesOnPauseAndTap()
    {
        string video = Write("v.mp4", "");
        // The last character appended to the path is a type digit; the loaded player must hold the
        // path without it.
        Assert.Contains("onUnityLoadFinished Video(Clone)", Play("MessageCenter onLoadVideo " + video + "1"));
        VideoPlaybackBehaviour player = Find("Video(Clone)").GetComponent<VideoPlaybackBehaviour>();
        Assert.Equal(video, player.m_path);
        Assert.Equal("VideoShader/FilterfColor", Find("Video(Clone)").GetComponent<Renderer>().material.shader.name);
        // The stub's Update sets isPlaying on load, so the expected false state comes from the
        // scene pausing the video, and each "pause" or tap then toggles it.
        Assert.False(player.isPlaying);
        Play("MessageCenter pause");
        Assert.True(player.isPlaying);
        Play("touch 500,500 500,500");
        Assert.False(player.isPlaying);
    }

    [Fact]
    public void ModelBundlePlaysItsAudioStepsRecordsAndReloads()
    {
        // The bundle text names animator states A, B, C, R; the assertions walk them: B with audio
        // after a few frames, C later, R on recording and A on audio reload.
        string bundle = Write("robot.bundle", "A - B\nB next C\n* record R\n* reset A\n");
        Assert.Contains("onUnityLoadFinished Dynamic3D(Clone)", Play($"MessageCenter onLoad3D {bundle}#1#{Wav("m.wav", 0.5f)}"));
        Animator animator = Find("robot(Clone)").GetComponent<Animator>();
        AudioSource audio = Find("Dynamic3D(Clone)").GetComponent<AudioSource>();
        bool at(string state) => animator.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash(state);
        Frames(5);
        Assert.True(at("B") && audio.isPlaying);
        Frames(30);
        Assert.True(at("C"));
        Play("MessageCenter startRecordAudio");
        Assert.True(at("R"));
        Play("MessageCenter reloadAudio " + Wav("n.wav", 2));
        Assert.True(at("A"));
        Assert.Equal(2, audio.clip.length);
    }

    [Fact]
    public void ObjModelIsTexturedAndSizedToTheTarget()
    {
        Assert.Contains("onUnityLoadFinished Static3D(Clone)", Play("target poster 42 480 600", "MessageCenter onLoadObj " + Obj()));
        Transform model = Find("model");
        Assert.Equal(1, model.localScale.x, 3);
        Assert.Equal(64, model.GetComponent<Renderer>().material.mainTexture.width);
    }

    [Fact]
    public void TextIsShown()
    {
        Assert.Contains("onUnityLoadFinished Text(Clone)", Play("MessageCenter onLoadText hello world"));
        Assert.Equal("hello world", Find("Text(Clone)").GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void MusicPlaysPausesSeeksAndShowsItsTimes()
    {
        // A 125-second clip is expected to show as "2:05"; seeking to 70 seconds at 420 shows
        // "1:10".
        string loaded = Play($"MessageCenter onLoadMusic file://{Wav("m.wav", 125)}#file://{Png("c.png", 30, 20)}");
        Assert.Contains("onUnityLoadFinished Music(Clone)", loaded);
        Transform music = Find("Music(Clone)");
        Text text(string name) => music.FindChild(name).GetComponentInChildren<Text>();
        Assert.Equal("2:05", text("MaxTime").text);
        Assert.Equal("||", text("Button").text);
        Assert.Equal(30, music.FindChild("Image").GetComponent<RawImage>().texture.width);
        Play("Music(Clone) pause");
        Assert.Equal(">", text("Button").text);
        Play("slide 70");
        Assert.Equal(70, music.GetComponent<AudioSource>().time);
        Assert.Equal("1:10", text("CurrentTime").text);
    }

    [Fact]
    public void GesturesFromTheHostAndTouchTurnScaleMoveAndReset()
    {
        Play("MessageCenter onLoadObj " + Obj());
        Transform model = Find("Static3D(Clone)");
        Quaternion before = model.rotation;
        Play("MessageCenter rotate 10,0");
        // A host rotate of 10,0 is expected to turn the model by 8 degrees, and a move of 10,0 at
        // 436 to shift it by 5 units.
        Assert.Equal(8, Quaternion.Angle(before, model.rotation), 2);
        Play("MessageCenter pinch 1.5");
        Assert.Equal(1.5f, model.localScale.x);
        Vector3 place = model.position;
        Play("MessageCenter move 10,0");
        Assert.Equal(5, Vector3.Distance(place, model.position), 2);
        Play("MessageCenter reset3D");
        Assert.Equal(Vector3.one, model.localScale);
        Assert.Equal(Vector3.zero, model.localPosition);
        // After reset3D, a one-finger drag through 500, 600 and 700 is expected to leave the model
        // 10 degrees from identity.
        Play("touch 500,500 600,500 700,500");
        Assert.Equal(10, Quaternion.Angle(Quaternion.identity, model.localRotation), 2);
    }

    [Fact]
    public void PhotoIsSavedAndItsPathReported()
    {
        string saved = Play("MessageCenter takePhoto").Trim();
        Assert.StartsWith("onUnitySaveSnapshot " + Application.persistentDataPath, saved);
        using (FileStream png = File.OpenRead(saved.Split(' ')[1]))
        {
            Assert.Equal(1920, StbImageSharp.ImageInfo.FromStream(png).Value.Height);
        }
    }

    [Fact]
    public void ScreenRecordingStartsStopsAndReportsItsPathOrThatItIsNotAvailable()
    {
        Play("ShareREC setVideoSavePath " + dir);
        Assert.Contains("onUnityRecorderStarted", Play("ShareREC startRecorderView"));
        // The stop callback's second space-separated word is the saved file's path, which must lie
        // under the chosen folder.
        string path = Play("ShareREC stopRecorderView").Trim().Split(' ')[1];
        Assert.True(File.Exists(path) && path.StartsWith(dir));
        // A save path under a subfolder the test never creates must make the next start report an
        // error instead of starting.
        Play("ShareREC setVideoSavePath " + dir + "/missing");
        Assert.Contains("onUnityStartRecorderError", Play("ShareREC startRecorderView"));
    }

    [Fact]
    public void CameraSwitchesBetweenFrontAndBack()
    {
        Play("ARCamera ConvertCameraDir 0");
        Assert.Equal(CameraDevice.CameraDirection.CAMERA_FRONT, CameraDevice.Instance.Direction);
        Assert.True(CameraDevice.Instance.Running && Find("ARCamera").GetComponent<FARConvertCamera>().isCameraFront);
        // With the front camera the content is mirrored by a z scale of -1, and the back camera
        // restores 1.
        Assert.Equal(-1, Find("aroNode").localScale.z);
        Play("ARCamera ConvertCameraDir 1");
        Assert.Equal(CameraDevice.CameraDirection.CAMERA_BACK, CameraDevice.Instance.Direction);
        Assert.Equal(1, Find("aroNode").localScale.z);
    }

    [Fact]
    public void ScreenAndContentOrientationChange()
    {
        Play("OrientationMannager changeScreenOrientation LandscapeLeft");
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        Play("OrientationMannager changeContentOrientation LandscapeRight");
        Assert.True(Find("OrientationMannager").GetComponent<OrientationHandler>().isLand);
        // LandscapeRight content orientation is expected to turn Position2D to Euler(-180, 90,
        // -90).
        Assert.True(Quaternion.Angle(Quaternion.Euler(-180, 90, -90), Find("Position2D").localRotation) < 0.1f);
    }

    [Fact]
    public void MagnificationScalesTheTarget()
    {
        Play("target poster 42 200 100", "MessageCenter setMagnification 2");
        Assert.Equal(200, Find("ImageTarget").localScale.x, 3);
    }

    [Fact]
    public void ClearAndAppPauseRemoveTheContentAndInitCloudRecoReloadsTheScene()
    {
        Play("MessageCenter onLoadText hi");
        Assert.Equal(1, Find("aroNode").childCount);
        Play("MessageCenter clear");
        Assert.Equal(0, Find("aroNode").childCount);
        // A "background" command straight after loading is expected to clear the new content
        // again, like "clear".
        Play("MessageCenter onLoadText hi", "background");
        Assert.Equal(0, Find("aroNode").childCount);
        Transform center = Find("MessageCenter");
        Assert.Contains("onUnityInitCloudRecoDone", Play("MessageCenter initCloudReco"));
        // initCloudReco reloads the scene, so MessageCenter is expected to be a new object.
        Assert.NotSame(center, Find("MessageCenter"));
    }

    [Fact]
    public void HexByteConvertRoundTripsAndRefusesNonHex()
    {
        // sbyte -1 is 0xFF and 16 is 0x10, giving "FF10" both ways.
        Assert.Equal("FF10", HexByteConvert.ByteArrayToHexString(new sbyte[] { -1, 16 }));
        Assert.Equal(new sbyte[] { -1, 16 }, HexByteConvert.HexStringToByteArray("FF10"));
        Assert.Throws<System.FormatException>(() => HexByteConvert.HexStringToByteArray("ZZ"));
    }

    [Fact]
    public void MeshRendererExampleSwingsBetweenItsBounds()
    {
        Transform example = Find("MeshRendererExample");
        // Samples the quaternion's y component, not an angle, over 240 frames.
        float[] y = Enumerable.Range(0, 240).Select(i => { World.Frame(); return example.rotation.y; }).ToArray();
        // A turning point is where successive differences change sign; each maximum must lie in
        // [0.8, 0.81) and each minimum in (0.28, 0.3).
        int[] turns = Enumerable.Range(1, 238).Where(i => (y[i] - y[i - 1]) * (y[i + 1] - y[i]) < 0).ToArray();
        Assert.True(turns.Length > 3);
        Assert.All(turns, i => Assert.True(y[i] > y[i - 1] ? y[i] >= 0.8f && y[i] < 0.81f : y[i] > 0.28f && y[i] < 0.3f));
    }
}
