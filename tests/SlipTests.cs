/*
 * Regression checks that drive the player with host messages and then inspect scene objects. They
 * cover a model with no type, number parsing under a comma-decimal culture, and a camera switch
 * sent before any content.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>
/// The slips mended in FARAudioAnimationController, FAR3DInteraction, FARMessageHandle and
/// AnimationsManager.
/// </summary>
public class SlipTests : SceneTest
{
    [Fact]
    public void ModelAloneWithNoTypeGoesBackToTheFirstStepAfterTheAudioStep()
    {
        string bundle = Write("robot.bundle", "A - B\n* reset A\n");
        Play("MessageCenter onLoad3D " + bundle);
        // The bundle names no audio, so the audio source holds no clip.
        Assert.Null(Find("Dynamic3D(Clone)").GetComponent<AudioSource>().clip);
        Frames(10);
        Assert.Equal(Animator.StringToHash("A"), Find("robot(Clone)").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash);
    }

    [Fact]
    public void HostNumbersReadWithADotUnderACommaCulture()
    {
        Play("MessageCenter onLoadObj " + Obj());
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German formatting uses a comma as the decimal separator, so culture-sensitive parsing
        // would misread 1.5.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Play("MessageCenter pinch 1.5");
        }
        finally
        {
            // Restored in finally so that a failing pinch cannot leave later tests running under
            // German culture.
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(1.5f, Find("Static3D(Clone)").localScale.x);
    }

    [Fact]
    public void FrontCameraBeforeAnyContentStillPlacesItInFrontOfTheCamera()
    {
        Play("ARCamera ConvertCameraDir 0", "MessageCenter onLoadPicture " + Png("a.png", 800, 600));
        float distance = Find("Position2D").localPosition.z;
        Assert.True(float.IsFinite(distance) && distance > 0);
        Assert.True(Vector3.Distance(Find("aroNode").position, Find("Position2D").position) < 0.01f);
    }
}
