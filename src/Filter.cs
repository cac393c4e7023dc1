/// <summary>
/// Resonant low-pass of two one-pole stages in series (12 dB/octave), with the second stage's
/// difference fed back into the first for resonance.
/// </summary>
public class Filter {
    public enum FilterMode {LowPass};
    public enum FilterOrder {Second_12db_oct};

    private FilterMode mFilterMode;
    private FilterOrder mFilterOrder;
    private float mCutoff,
                  mResonance,
                  mFeedback;
    private float buf0, buf1;

    public void SetFilterMode(FilterMode mode)
    {
        mFilterMode = mode;
    }

    public void SetFilterOrder(FilterOrder order)
    {
        mFilterOrder = order;
    }

    // cutoff 0..1 becomes a one-pole coefficient in 0.01..0.99, so the filter never closes fully
    public void SetCutoff(float cutoff)
    {
        mCutoff = 0.01f + 0.98f * cutoff;
        UpdateFeedback();
    }

    // resonance 0..1 is kept below 1, where the feedback would ring on without input
    public void SetResonance(float resonance)
    {
        mResonance = 0.95f * resonance;
        UpdateFeedback();
    }

    private void UpdateFeedback()
    {
        mFeedback = mResonance + mResonance / (1f - mCutoff);
    }

    public float Process(float input)
    {
        buf0 += mCutoff * (input - buf0 + mFeedback * (buf0 - buf1));
        buf1 += mCutoff * (buf0 - buf1);
        return buf1;
    }
}
