/*
 * Renders one note by phase modulation. A carrier waveform's phase is offset by two sine
 * modulators that run at fixed ratios of the carrier frequency. Their depth is shaped by an FM
 * envelope and an LFO. The result is scaled by velocity, LFO tremolo and the volume envelope, then
 * crossfaded with a low-pass filtered copy. FMSynth calls the setters from UI events and calls
 * NextSample from the audio callback. isActive gates rendering and is cleared here once the volume
 * envelope reaches Off.
 */
using UnityEngine;

public class FMVoice {
    /// <summary>
    /// The carrier phase wraps at 600π, which is 300 carrier cycles, instead of 2π. Modulators read
    /// the phase times a ratio of 1 or less, and wrapping every carrier cycle would cut their sine
    /// waves short each cycle.
    /// </summary>
    private const int MAX_PHASE_PI = 600;
    private const float alpha = 0.9999f;

    public bool isActive;
    public int mNoteNumber, mOctaveNumber;
    public Envelope mVolumeEnvelope,
                    mFMEnvelope;
    private Oscillator oscLFO;
    private float lfoAmp, lfoFreq;
    private float mVelocity;
    private int type;
    private float filterLevel,
                  lfoLevel,
                  m1Level,
                  m2Level,
                  m1Frequency,
                  m2Frequency,
                  m1Envelope,
                  m2Envelope,
                  m1LFO,
                  m2LFO;
    private Filter filter;
    private float modSum;
    
    private float output, volEnv, fmEnv, lfo, value;
    private float phase, dPhase;
    private int i;
    private float glide;
    /// <summary>
    /// Read once when the voice is constructed.
    /// </summary>
    private int sampleRate = AudioSettings.outputSampleRate;

    public FMVoice(int modCount)
    {
        // -1 marks a voice with no note until SetNoteNumber runs.
        mNoteNumber = -1;
        mVelocity = 0f;
        isActive = false;
        mVolumeEnvelope = new Envelope();
        mFMEnvelope = new Envelope();
        
        oscLFO = new Oscillator();
        oscLFO.SetMode(Oscillator.OscillatorMode.Sine);
        oscLFO.SetFrequency(1f);
        
        filter = new Filter();
        filter.SetFilterMode(Filter.FilterMode.LowPass);
        filter.SetFilterOrder(Filter.FilterOrder.Second_12db_oct);
        filter.SetCutoff(0.5f);
        filter.SetResonance(0f);
    }
    
    public void Reset()
    {
        mNoteNumber = -1;
        mVelocity = 0f;
        phase = 0f;
        mVolumeEnvelope.Reset();
        mFMEnvelope.Reset();
        oscLFO.Reset();
    }
    
    public void SetNoteNumber(int noteNumber)
    {
        mNoteNumber = noteNumber;
        glide = 0f;
        SetFrequency();
    }
    
    public void SetOctave(int octave)
    {
        mOctaveNumber = octave;
        SetFrequency();
    }
    
    private void SetFrequency()
    {
        // Frequency doubles per octave and rises by 2^(1/12) per semitone from the base. Octave 2,
        // note 9 and glide 0 give 65.406 * 2^(2 + 0.75) ≈ 440 Hz.
        float f = 65.406f * Mathf.Pow(2f, mOctaveNumber + (mNoteNumber + glide) / 12f);
        // dPhase is in radians per sample: 440 Hz at 48000 Hz gives about 0.0576.
        dPhase = (f * 2f * Mathf.PI / sampleRate);
    }
    
    public void SetVelocity(float velocity)
    {
        mVelocity = velocity;
    }
    
    // for sound type
    public void SetOscMode(Oscillator.OscillatorMode mode)
    {
        type = (int)mode;
    }
    
    public void SetGlide(float glide)
    {
        // An input of -1 to 1 becomes -2 to 2 semitones in SetFrequency.
        this.glide = 2 * glide;
        SetFrequency();
    }
    
    public void SetFilterLevel(float level)
    {
        filterLevel = level;
    }
    
    public void SetLFOLevel(float level)
    {
        lfoLevel = level;
    }
    
    public void SetModLevel(int mod, float level)
    {
        if (mod == 0)
            m1Level = level;
        else
            m2Level = level;
    }
    
    public void SetModFrequency(int mod, float frequency)
    {
        // The knob snaps to quarter steps and becomes a ratio 1 / (1 + f). A value of 0.3 rounds
        // to 0.25, giving a ratio of 0.8. The ratio runs from 1 (unison with the carrier) at 0 to
        // 0.5 at 1.
        frequency = Mathf.Round(4f * frequency) / 4f;
        float ratio = 1f / (1f + frequency);
        if (mod == 0)
            m1Frequency = ratio;
        else
            m2Frequency = ratio;
    }
    
    public void SetModEnvelope(int mod, float level)
    {
        if (mod == 0)
            m1Envelope = level;
        else
            m2Envelope = level;
    }
    
    public void SetModLFO(int mod, float level)
    {
        if (mod == 0)
            m1LFO = level;
        else
            m2LFO = level;
    }
    
    public void SetLFOMode(Oscillator.OscillatorMode mode)
    {
        oscLFO.SetMode(mode);
    }
    
    public void SetLFOFrequency(float coarse, float fine)
    {
        oscLFO.SetFrequency(8 * coarse + fine);
    }
    
    public void SetLFOFrequency(float frequency)
    {
        oscLFO.SetFrequency(frequency);
    }
    
    public void SetFilterCutoff(float cutoff)
    {
        filter.SetCutoff(cutoff);
    }
    
    public void SetFilterResonance(float res)
    {
        filter.SetResonance(res);
    }

    public float NextSample()
    {
        // voice stops once the volume envelope is off
        if (mVolumeEnvelope.GetCurrentStage() == Envelope.EnvelopeStage.Off)
            isActive = false;
            
        // The Off check comes first, so a voice deactivates itself on the audio thread and returns
        // silence from then on.
        if (!isActive) return 0f;
        
        // envelopes
        fmEnv = mFMEnvelope.NextSample();

        // LFO
        lfo = oscLFO.NextSample();
        
        // calculate superposition of FM modulators
        modSum = 0f;
        // Each modulator is a sine at the carrier phase times its ratio, scaled by its level. The
        // LFO factor 1 + 3 * depth * lfo spans -2 to 4 at full depth, and the envelope factor is 1
        // + 2 * depth * env. The sum is added to the carrier phase in radians.
        modSum += Mathf.Sin(phase * m1Frequency) * m1Level * (1f + 3f * m1LFO * lfo) * (1f + 2f * m1Envelope * fmEnv);
        modSum += Mathf.Sin(phase * m2Frequency) * m2Level  * (1f + 3f * m2LFO * lfo) * (1f + 2f * m2Envelope * fmEnv);

        // generate sample
        output = OscFunc(phase + modSum,type) * mVelocity * (1f - lfoLevel + lfoLevel * (lfo + 1f) / 2f) * mVolumeEnvelope.NextSample();
        
        // advance phase and reset if necessary
        phase += dPhase;
        while (phase > MAX_PHASE_PI * Mathf.PI)
            phase -= MAX_PHASE_PI * Mathf.PI;
        
        // apply a filter if necessary
        return filterLevel * filter.Process(output) + (1f - filterLevel) * output;
    }
    
    public float OscFunc(float x, int t = 0)
    {
        value = x;
        // The argument may be negative after adding modSum; the formulas below need [0, 2π).
        while (value < 0f)
            value += 2 * Mathf.PI;
        switch (t)
        {
            default:
            case 0:     // sine
                value = Mathf.Sin(x);
                break;
            case 1:     // triangle
                while (value >= 2 * Mathf.PI)
                    value -= 2 * Mathf.PI;
                // The triangle maps [0, 2π) to -1..1, takes the absolute value and rescales,
                // giving 1 at 0, -1 at π and back toward 1 at 2π.
                value = -1f + value / Mathf.PI;
                value = 2 * (Mathf.Abs(value) - 0.5f);
                break;
            case 2:     // saw
                while (value >= 2 * Mathf.PI)
                    value -= 2 * Mathf.PI;
                // The saw falls linearly from 1 at phase 0 toward -1 at 2π.
                value = 1f - value / Mathf.PI;
                break;
            case 3:     // square
                while (value >= 2 * Mathf.PI)
                    value -= 2 * Mathf.PI;
                // The square is +1 for the first half cycle, up to and including π, and -1 after.
                if (value <= Mathf.PI)
                    value = 1f;
                else
                    value = -1f;
                break;
        }
        return value;
    }
}
