/*
 * Checks Envelope, Filter and FMVoice on their own, without a scene, by stepping them sample by
 * sample at 48000 Hz. Pitch is measured by counting upward zero crossings, and filtering by the
 * peak of the settled output.
 */
using UnityEngine;
using Xunit;

// The scenes share Unity's static state (objects, the back key's stack), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Sound
{
    public const int Rate = 48000;

    /// <summary>
    /// Counts each step from below zero to zero or above, once per cycle, then scales the count to
    /// per second: 440 crossings in 48000 samples give 440 Hz. One second of samples makes the
    /// count good to about 1 Hz.
    /// </summary>
    public static float Frequency(float[] samples)
    {
        int rising = 0;
        for (int i = 1; i < samples.Length; i++)
            if (samples[i - 1] < 0f && samples[i] >= 0f)
                rising++;
        return rising * (float)Rate / samples.Length;
    }
}

public class RuleTests
{
    [Fact]
    public void EnvelopeRisesDecaysToSustainAndReleasesToOff()
    {
        Envelope env = new Envelope();
        // Knob 0 gives 0.001 s, so the attack climbs 1/48 per sample and reaches 1 in 48 samples.
        // Decay down to 0.5 and release from 0.5 take 24 samples each, well inside the 200-sample
        // loops.
        env.SetStageValue(Envelope.EnvelopeStage.Attack, 0f);
        env.SetStageValue(Envelope.EnvelopeStage.Decay, 0f);
        env.SetStageValue(Envelope.EnvelopeStage.Sustain, 0.5f);
        env.SetStageValue(Envelope.EnvelopeStage.Release, 0f);
        env.EnterStage(Envelope.EnvelopeStage.Attack);
        float first = env.NextSample(), second = env.NextSample();
        Assert.True(first > 0f && second > first);
        for (int i = 0; i < 200; i++) env.NextSample();
        Assert.Equal(Envelope.EnvelopeStage.Sustain, env.GetCurrentStage());
        Assert.Equal(0.5f, env.NextSample());

        env.EnterStage(Envelope.EnvelopeStage.Release);
        Assert.True(env.NextSample() < 0.5f);
        for (int i = 0; i < 200; i++) env.NextSample();
        Assert.Equal(Envelope.EnvelopeStage.Off, env.GetCurrentStage());

        env.EnterStage(Envelope.EnvelopeStage.Attack);
        env.NextSample();
        env.Reset();
        Assert.Equal(Envelope.EnvelopeStage.Off, env.GetCurrentStage());
        Assert.Equal(0f, env.NextSample());
    }

    /// <summary>
    /// Runs 0.1 s of a pure sine through a fresh filter at resonance 0, then takes the peak of the
    /// second half, after the filter has settled.
    /// </summary>
    private static float FilteredPeak(float cutoff, float frequency)
    {
        Filter filter = new Filter();
        filter.SetCutoff(cutoff);
        float[] output = new float[Sound.Rate / 10];
        for (int i = 0; i < output.Length; i++)
            output[i] = filter.Process(Mathf.Sin(2f * Mathf.PI * frequency * i / Sound.Rate));
        return Scene.Peak(output[(output.Length / 2)..]);
    }

    [Fact]
    public void FilterWeakensHighTonesMoreAndCutoffMovesThat()
    {
        Assert.True(FilteredPeak(0.1f, 8000f) < 0.3f * FilteredPeak(0.1f, 200f));
        Assert.True(FilteredPeak(0.9f, 8000f) > 2f * FilteredPeak(0.1f, 8000f));
    }

    [Fact]
    public void VoiceNoteNineAtOctaveTwoIs440AndGlideOneIsTwoSemitonesUp()
    {
        FMVoice voice = new FMVoice(2);
        voice.SetNoteNumber(9);
        voice.SetOctave(2);
        voice.SetVelocity(1f);
        voice.isActive = true;
        voice.mVolumeEnvelope.EnterStage(Envelope.EnvelopeStage.Attack);
        float[] samples = new float[Sound.Rate];
        for (int i = 0; i < samples.Length; i++) samples[i] = voice.NextSample();
        Assert.InRange(Sound.Frequency(samples), 438f, 442f);

        // Glide 1 is expected to move the note two semitones up: 440 × 2^(2/12) ≈ 493.9 Hz.
        voice.SetGlide(1f);
        for (int i = 0; i < samples.Length; i++) samples[i] = voice.NextSample();
        Assert.InRange(Sound.Frequency(samples), 491.9f, 495.9f);
    }

    [Fact]
    public void OscFuncWrapsNegativeArgumentsForEveryWaveform()
    {
        FMVoice voice = new FMVoice(2);
        for (int t = 0; t < 4; t++)
            foreach (float x in new[] { -0.1f, -2f, -7f })
                Assert.Equal(voice.OscFunc(x + 2 * Mathf.PI, t), voice.OscFunc(x, t), 4);
        Assert.InRange(voice.OscFunc(-0.1f, 2), -1f, -0.9f);
    }
}
