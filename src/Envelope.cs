using UnityEngine;

/// <summary>
/// Linear ADSR envelope. Attack, decay and release are the times to travel the full 0..1 range,
/// so a release from a lower level ends sooner; sustain is a level.
/// </summary>
public class Envelope {
    public enum EnvelopeStage {Off, Attack, Decay, Sustain, Release};

    // Knob 0 gives the shortest time and knob 1 the longest, in seconds.
    private const float MIN_TIME = 0.001f, MAX_TIME = 2f;

    private EnvelopeStage mStage = EnvelopeStage.Off;
    private float mLevel;
    private float mAttack = 0.01f,
                  mDecay = 0.5f,
                  mSustain = 0.6f,
                  mRelease = 0.3f;
    private int sampleRate = AudioSettings.outputSampleRate;

    public void SetStageValue(EnvelopeStage stage, float value)
    {
        float time = MIN_TIME + (MAX_TIME - MIN_TIME) * value;
        switch (stage)
        {
            case EnvelopeStage.Attack :
                mAttack = time;
                break;
            case EnvelopeStage.Decay :
                mDecay = time;
                break;
            case EnvelopeStage.Sustain :
                mSustain = value;
                break;
            case EnvelopeStage.Release :
                mRelease = time;
                break;
        }
    }

    public void EnterStage(EnvelopeStage stage)
    {
        mStage = stage;
    }

    public EnvelopeStage GetCurrentStage()
    {
        return mStage;
    }

    public void Reset()
    {
        mStage = EnvelopeStage.Off;
        mLevel = 0f;
    }

    // moves one sample on and returns the level
    public float NextSample()
    {
        switch (mStage)
        {
            case EnvelopeStage.Off :
                mLevel = 0f;
                break;
            case EnvelopeStage.Attack :
                mLevel += 1f / (mAttack * sampleRate);
                if (mLevel >= 1f) {
                    mLevel = 1f;
                    mStage = EnvelopeStage.Decay;
                }
                break;
            case EnvelopeStage.Decay :
                mLevel -= 1f / (mDecay * sampleRate);
                if (mLevel <= mSustain) {
                    mLevel = mSustain;
                    mStage = EnvelopeStage.Sustain;
                }
                break;
            case EnvelopeStage.Sustain :
                mLevel = mSustain;
                break;
            case EnvelopeStage.Release :
                mLevel -= 1f / (mRelease * sampleRate);
                if (mLevel <= 0f) {
                    mLevel = 0f;
                    mStage = EnvelopeStage.Off;
                }
                break;
        }
        return mLevel;
    }
}
