/*
 * Drives a fresh Scene per test through Handle, as the example's input lines do, and checks what a
 * user would hear or see: pitch by zero crossings, silence by a peak of exactly 0, labels and
 * pop-up states. xUnit builds a new instance for each test. GameObject.Find returns the newest
 * object of a name, so names reach this test's objects.
 */
using UnityEngine;
using Xunit;

/// <summary>What a user does, through the scene as the example builds it.</summary>
public class SceneTests
{
    private readonly Scene scene = new Scene();

    /// <summary>
    /// Fails the test on any line Handle can't read.
    /// </summary>
    private void Do(params string[] lines)
    {
        foreach (string line in lines)
            Assert.DoesNotContain("can't read", scene.Handle(line));
    }

    [Fact]
    public void KeySounds440AndFallsSilentAfterRelease()
    {
        Do("press 0 9");
        Assert.InRange(Sound.Frequency(scene.Run(1f)), 438f, 442f);
        Do("release 0 9");
        // Half a second lets the release end before the silence check.
        scene.Run(0.5f);
        Assert.Equal(0f, Scene.Peak(scene.Run(0.1f)));
    }

    [Fact]
    public void SeventhNoteIsDropped()
    {
        // Six held notes in block 1 come first. Key 0 9 is never released, so silence after the
        // six releases means the seventh note is not playing.
        for (int key = 0; key < 6; key++)
            Do("press 1 " + key);
        Do("press 0 9");
        for (int key = 0; key < 6; key++)
            Do("release 1 " + key);
        scene.Run(0.5f);
        Assert.Equal(0f, Scene.Peak(scene.Run(0.1f)));
    }

    [Fact]
    public void SlidingOntoAnotherKeyMovesTheNote()
    {
        Do("press 0 9", "slide 0 9 0 11");
        scene.Run(0.5f);
        Assert.InRange(Sound.Frequency(scene.Run(1f)), 491.9f, 495.9f);
    }

    [Fact]
    public void OctaveButtonsStopAtOneAndFiveAndReleaseHeldNotes()
    {
        // The octave rises one per click and stops at 5, and the held note must fall silent. Five
        // minus clicks from 5 would reach 0 without the lower limit of 1.
        Do("press 0 9", "click btn_octPlus", "click btn_octPlus", "click btn_octPlus");
        Assert.Equal("5", scene.synth.lbl_octave.text);
        scene.Run(0.5f);
        Assert.Equal(0f, Scene.Peak(scene.Run(0.1f)));
        for (int i = 0; i < 5; i++)
            Do("click btn_octMinus");
        Assert.Equal("1", scene.synth.lbl_octave.text);
    }

    [Fact]
    public void WaveformButtonCyclesItsSprites()
    {
        Assert.Equal("sinus", scene.synth.ui_oscMode.normalSprite);
        foreach (string sprite in new[] { "triangle", "saw", "rectangle", "sinus" }) {
            Do("click ui_oscMode");
            Assert.Equal(sprite, scene.synth.ui_oscMode.normalSprite);
        }
    }

    [Fact]
    public void PitchWheelBendsTwoSemitones()
    {
        Do("press 0 9", "set sld_pitch 1");
        Assert.InRange(Sound.Frequency(scene.Run(1f)), 491.9f, 495.9f);
        Do("set sld_pitch 0");
        // 392 Hz is 440 × 2^(-2/12), two semitones down.
        Assert.InRange(Sound.Frequency(scene.Run(1f)), 390f, 394f);
    }

    [Fact]
    public void ModWheelChangesTheSoundOnlyForTargetsThatAreOn()
    {
        Do("press 0 9", "set ui_filter 1", "set ui_filterFreq 0.02");
        scene.Run(0.5f);
        float closed = Scene.Peak(scene.Run(0.2f));
        Do("set sld_mod 1");
        Assert.Equal(closed, Scene.Peak(scene.Run(0.2f)), 3);
        // The value is 0.9 rather than 1 because the slider runs onChange only when its value
        // changes, and it already holds 1.
        Do("toggle modFilter on", "set sld_mod 0.9");
        Assert.True(Scene.Peak(scene.Run(0.2f)) > 3f * closed);
    }

    [Fact]
    public void SustainKnobReachesTheVoices()
    {
        Do("press 0 9");
        scene.Run(1f);
        Assert.True(Scene.Peak(scene.Run(0.1f)) > 0.1f);
        // A sustain near zero must bring the held note below 0.01.
        Do("set ui_volume_envelope[2] 0.02");
        Assert.True(Scene.Peak(scene.Run(0.1f)) < 0.01f);
    }

    [Fact]
    public void RecordingIsRefusedBeforeOneSecondThenKept()
    {
        Do("press 0 9", "click btn_record");
        scene.Run(0.6f);
        Assert.DoesNotContain("clip", scene.Handle("click btn_stop"));
        Assert.True(scene.synth.recOutput);
        scene.Run(0.6f);
        // Two runs of 29 buffers are 59392 frames, and 59392 / 48000 = 1.237 s, shown as 1.24.
        Assert.Contains("clip 1.24 s, 2 ch, 48000 Hz", scene.Handle("click btn_stop"));
        Assert.False(scene.synth.recOutput);
        Assert.Equal(2 * 29 * 1024, scene.synth.record.samples);
    }

    [Fact]
    public void SaveDialogGreysSaveByItsRuleAndIsDestroyedOnClose()
    {
        UISaveFileDialog full = scene.OpenSave(250, 200);
        Assert.Equal("250 MB", full.mSize.text);
        Assert.Equal(UIButtonColor.State.Disabled, full.mSave.state);
        Do("click save1.cancel");
        // A destroyed object leaves the object list together with its children, so Find no longer
        // returns the cancel button.
        Assert.False(full.gameObject);
        Assert.Null(GameObject.Find("save1.cancel"));

        UISaveFileDialog unknown = scene.OpenSave(250, 0);
        // With 0 MB free, the Save button stays enabled.
        Assert.Equal(UIButtonColor.State.Normal, unknown.mSave.state);
        Do("click save2.save");
        Assert.False(unknown.gameObject);
    }

    [Fact]
    public void MessagePopupShowsItsTextAndClosesByBody()
    {
        UITextPopup popup = scene.OpenMessage("hello");
        Assert.Equal("hello", popup.mTextLabel.text);
        Do("click message1.body");
        Assert.False(popup.gameObject);
    }

    [Fact]
    public void BackKeyClosesOnlyTheNewestPopup()
    {
        UITextPopup below = scene.OpenMessage("below");
        UISaveFileDialog save = scene.OpenSave(10, 200);
        UITextPopup message = scene.OpenMessage("hello");
        Do("back");
        Assert.False(message.gameObject);
        Assert.True(save.gameObject);
        // a second close of a closing pop-up leaves the back action of the one below it
        message.Close();
        Do("back");
        Assert.False(save.gameObject);
        save.Close();
        Do("back");
        Assert.False(below.gameObject);
    }
}
