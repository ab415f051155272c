/*
 * Edge-case tests use the same scene and commands as the job tests and cover gallery wrapping and
 * shrinking, size fallbacks, video type digits, a missing cover, and two-finger gestures that
 * depend on tracking state.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests : SceneTest
{
    /// <summary>
    /// The texture on the gallery quad, which identifies the picture shown by its height.
    /// </summary>
    Texture Shown => Find("MultipleImage(Clone)").GetComponent<Renderer>().material.mainTexture;

    [Fact]
    public void GalleryWrapsShrinksTallerPicturesAndASecondGalleryHoldsOnlyItsOwn()
    {
        Png("a.png", 100, 100); Png("b.png", 100, 50); Png("c.png", 100, 200);
        // Sliding back from the first picture wraps to the last one, c, which is 200 tall on a 100
        // width, so its width scale shrinks to 100 / 200 = 0.5.
        Play($"MessageCenter onLoadMultipleImage {dir}#a.png,b.png,c.png", "MessageCenter slideImage -1");
        Assert.Equal(200, Shown.height);
        Assert.Equal(new Vector3(0.5f, 1, 1), Find("MultipleImage(Clone)").localScale);
        Play("MessageCenter slideImage 1");
        Assert.Equal(100, Shown.height);
        Png("d.png", 100, 30); Png("e.png", 100, 40);
        // A second gallery with d and e must wrap between those two only, so one slide shows e at
        // height 40.
        Play($"MessageCenter onLoadMultipleImage {dir}#d.png,e.png", "MessageCenter slideImage 1");
        Assert.Equal(40, Shown.height);
        Play($"MultipleImage(Clone) loadPictures {dir}#a.png,b.png", "MessageCenter slideImage 1");
        Assert.Equal(50, Shown.height);
    }

    [Fact]
    public void TargetSizeFitsWiderContentToItsWidthAndFallsBackToOneWithoutASize()
    {
        Play("MessageCenter setMagnification 3");
        // Without a target size, magnification 3 leaves the scale at 1.
        Assert.Equal(1, Find("ImageTarget").localScale.x);
        Play("target poster 42 200 100", "MessageCenter onLoadPicture " + Png("a.png", 800, 200));
        // An 800x200 picture has a ratio of 0.25; 100 / 0.25 = 400 would exceed the 200 width, so
        // the scale is expected to fit the width, 200.
        Assert.Equal(200, Find("ImageTarget").localScale.x, 3);
    }

    [Fact]
    public void VideoTypeDigitPicksTheShaderOrKeepsItsOwnAndIsCutFromThePath()
    {
        string video = Write("v.mp4", "");
        Play("MessageCenter onLoadVideo " + video + "0");
        Assert.Equal("Unlit/Transparent", Find("Video(Clone)").GetComponent<Renderer>().material.shader.name);
        // Digit 2 leaves the material's own shader, which is null in this scene.
        Play("MessageCenter onLoadVideo " + video + "2");
        Assert.Null(Find("Video(Clone)").GetComponent<Renderer>().material.shader);
        Assert.Equal(video, Find("Video(Clone)").GetComponent<VideoPlaybackBehaviour>().m_path);
    }

    [Fact]
    public void MusicWithoutACoverLoadsNoCover()
    {
        // With no '#' cover part, the cover image gets no texture.
        Play($"MessageCenter onLoadMusic file://{Wav("m.wav", 1)}");
        Assert.Null(Find("Music(Clone)").FindChild("Image").GetComponent<RawImage>().texture);
    }

    [Fact]
    public void ObjWithoutATargetSizeHasItsLongestSideScaledToOne()
    {
        Play("MessageCenter onLoadObj " + Obj());
        Assert.Equal(0.5f, Find("model").localScale.x, 3);
    }

    [Fact]
    public void TwoFingerSpreadPinchesAndTwoFingerDragMovesOnlyWhileTheTargetIsLost()
    {
        Play("MessageCenter onLoadObj " + Obj());
        Transform model = Find("Static3D(Clone)");
        // Two fingers, separated by '/', spread from 200 to 400 pixels apart, and the model is
        // expected at scale 1.2.
        Play("touch 400,900/600,900 300,900/700,900 300,900/700,900");
        Assert.Equal(1.2f, model.localScale.x, 3);
        // While the target is tracked, a two-finger drag must not move the model; after "lost" the
        // same drag moves it 0.25.
        Play("target poster 42 200 100", "touch 400,900/600,900 450,900/650,900 450,900/650,900");
        Assert.Equal(0, model.localPosition.x);
        Play("lost", "touch 400,900/600,900 450,900/650,900 450,900/650,900");
        Assert.Equal(0.25f, model.localPosition.x, 3);
    }
}
