/*
 * Generates a periodic waveform from a phase accumulator in [0, 2π). Each call advances the phase
 * by frequency * 2π / sampleRate, and the mode chooses the formula. FMVoice uses it as its LFO.
 * The value is computed before the phase advances, so the first sample after Reset is taken at
 * phase 0.
 */
using UnityEngine;

public class Oscillator {
    private const float mPI = Mathf.PI;
    private const float twoPI = 2f * mPI;
    
    public enum OscillatorMode {Sine, Triangle, Saw, Square};
    private OscillatorMode mOscillatorMode;
    private float mFrequency,
                  mPhase,
                  mPhaseIncrement;
    private float value;
    /// <summary>
    /// Read when the oscillator is constructed.
    /// </summary>
    private int sampleRate = AudioSettings.outputSampleRate;

    public Oscillator()
    {
        mOscillatorMode = OscillatorMode.Sine;
        mFrequency = 440f;
        mPhase = 0f;
        UpdateIncrement();
    }

    public void Reset()
    {
        mPhase = 0.0f;
    }
    
    public void SetMode(OscillatorMode newMode)
    {
        mOscillatorMode = newMode;
    }
    
    public void SetFrequency(float frequency)
    {
        mFrequency = frequency;
        UpdateIncrement();
    }
    
    // frequency update
    private void UpdateIncrement()
    {
        mPhaseIncrement = mFrequency * twoPI / sampleRate;
    }
    
    // next sample output - phase is assumed to start at 0
    public float NextSample()
    {
        value = 0f;
        switch (mOscillatorMode)
        {
            case OscillatorMode.Sine :
                value = Mathf.Sin(mPhase);
                break;
            case OscillatorMode.Saw :
                // The saw falls from 1 at phase 0 toward -1 at 2π.
                value = 1f - 2 * mPhase / twoPI;
                break;
            case OscillatorMode.Square :
                if (mPhase <= mPI)
                    value = 1f;
                else
                    value = -1f;
                break;
            case OscillatorMode.Triangle :
                // The triangle is 1 at phase 0, -1 at π and rises back toward 1.
                value = -1f + 2 * mPhase / twoPI;
                value = 2 * (Mathf.Abs(value) - 0.5f);
                break;
        }
        mPhase += mPhaseIncrement;
        // A loop rather than one subtraction keeps the phase in range even when the increment
        // exceeds 2π at very high frequencies.
        while (mPhase >= twoPI)
            mPhase -= twoPI;
        return value;
    }
}
