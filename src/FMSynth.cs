/*
 * Runs a six-voice FM synthesizer. Start wires each knob, slider and button to setters that push
 * the same value into every FMVoice. OnNoteOn claims a free voice and OnNoteOff releases the
 * voices playing a note. Unity's audio callback then sums the active voices sample by sample.
 * Voices are built in Awake, so Start's handlers and the audio callback both depend on it having
 * run. While recording, each interleaved stereo frame goes into a list, and StopRecording turns
 * that list into an AudioClip once at least MIN_REC_TIME seconds are captured.
 */
using UnityEngine;
using System.Collections.Generic;

public class FMSynth : MonoBehaviour
{
    /// <summary>
    /// maxVoices caps polyphony, so a seventh held note is dropped by OnNoteOn. modCount sets how
    /// many modulator controls are wired, and FMVoice stores index 0 in one slot and any other
    /// index in a second slot.
    /// </summary>
    private const int maxVoices = 6, modCount = 2;
    private const float MIN_REC_TIME = 1f;
    
    public UIButton ui_oscMode;
    [HideInInspector]
    public int oscMode;
    /// <summary>
    /// Indexed by oscMode 0 to 3 in the same order as Oscillator.OscillatorMode, so ResetOscMode
    /// shows the sprite matching the waveform it sends to the voices.
    /// </summary>
    private string[] oscSprites = new string[] {"sinus", "triangle", "saw", "rectangle"};
    private float[] envV = {0.0001f, 0.002f, 0f, 0.001f};
    private float[] envF = {0f, 0.005f, 0.01f, 0.01f};
    
    // controls
    public UIKnob ui_filter;
    public UIKnob ui_lfo;
    public UIKnob[] ui_modLevel;
    public UIKnob[] ui_modFrequency;
    public UIKnob[] ui_modEnvelope;
    public UIKnob[] ui_modLFO;
    public UIKnob[] ui_fm_envelope;
    public UIKnob[] ui_volume_envelope;
    public UIKnob ui_lfoCoarse;
    public UIKnob ui_lfoFine;
    public UIKnob ui_filterFreq;
    public UIKnob ui_filterRes;
    public UISlider sld_pitch;
    public UISlider sld_mod;
    public UIButton btn_octMinus;
    public UIButton btn_octPlus;
    public UILabel lbl_octave;
    [HideInInspector]
    public int octave = 3;
    
    // system
    [HideInInspector]
    public int bufferSize,
                     numBuffers;
    [HideInInspector]
    public float[] outData;
    [HideInInspector]
    public bool modLFO,
                     modFilter,
                     modM2Level;
    private float output;
    private FMVoice[] voices;
    
    // recording
    [HideInInspector]
    public bool recOutput;
    [HideInInspector]
    public AudioClip record;
    private int outputRate;
    private List<float> buffer;
    public List<EventDelegate> onRecordFinished = new List<EventDelegate>();
    
    void Awake()
    {
        outputRate = AudioSettings.outputSampleRate;
        AudioSettings.speakerMode = AudioSpeakerMode.Stereo;
        // outData gets one mixed mono sample per audio frame, written at index i / channels in
        // OnAudioFilterRead.
        AudioSettings.GetDSPBufferSize(out bufferSize, out numBuffers);
        outData = new float[bufferSize];
        
        // initialize voices
        voices = new FMVoice[maxVoices];
        for (int i = 0; i < maxVoices; i++) {
            voices[i] = new FMVoice(modCount);
        }
    }
    
    void Start()
    {
        // set octave events
        EventDelegate.Add(btn_octPlus.onClick, delegate() {
            octave++;
            // Clamping after the step keeps the octave in 1 to 5. A press at a limit still calls
            // SetOctave with the unchanged value, which also releases the sounding notes.
            octave = Mathf.Clamp(octave, 1, 5);
            SetOctave(octave);
        });
        EventDelegate.Add(btn_octMinus.onClick, delegate() {
            octave--;
            octave = Mathf.Clamp(octave, 1, 5);
            SetOctave(octave);
        });
        
        // pitch events
        EventDelegate.Add(sld_pitch.onChange, delegate() {
            // The slider's 0 to 1 is mapped to -1 to 1, and FMVoice.SetGlide doubles it to a bend
            // of up to two semitones either way.
            foreach (FMVoice v in voices)
                v.SetGlide(2 * sld_pitch.value - 1);
        });
        
        // modulation events
        EventDelegate.Add(sld_mod.onChange, delegate() {
            foreach (FMVoice v in voices) {
                // The mod slider scales three things, each enabled by its flag. With modLFO, the
                // LFO frequency runs from 0 to the knob setting. With modFilter, the cutoff moves
                // linearly from the knob toward 0.5: knob 0.2 at slider 0.5 gives 0.2 + 0.3 * 0.5
                // = 0.35. With modM2Level, modulator 2's level moves from its knob toward 1.
                if (modLFO)
                    v.SetLFOFrequency(sld_mod.value * ( 8 * ui_lfoCoarse.value + ui_lfoFine.value));
                if (modFilter)
                    v.SetFilterCutoff(ui_filterFreq.value + (0.5f - ui_filterFreq.value) * sld_mod.value);
                if (modM2Level)
                    v.SetModLevel(1, ui_modLevel[1].value + (1f - ui_modLevel[1].value) * sld_mod.value);
            }
        });
        
        // bunch of UI events
        EventDelegate.Add(ui_oscMode.onClick, delegate() {
            oscMode++;
            // The cycle wraps after the fourth waveform, so oscMode stays a valid index into
            // oscSprites and OscillatorMode.
            if (oscMode >= 4)
                oscMode = 0;
            ResetOscMode();
        });
        EventDelegate.Add(ui_filter.OnValueChange, delegate() {
            foreach (FMVoice v in voices)
                v.SetFilterLevel(ui_filter.value);
        });
        EventDelegate.Add(ui_lfo.OnValueChange, delegate() {
            foreach (FMVoice v in voices)
                v.SetLFOLevel(ui_lfo.value);
        });
        for (int i = 0; i < modCount; i++) {
        	// The loop variable is copied because an anonymous delegate captures the for variable
        	// itself. Without the copy, every handler would read its final value, modCount, and
        	// index past the arrays.
        	int ind = i;
            EventDelegate.Add(ui_modLevel[ind].OnValueChange, delegate() {
                foreach (FMVoice v in voices)
                    v.SetModLevel(ind, ui_modLevel[ind].value);
            });
            EventDelegate.Add(ui_modFrequency[ind].OnValueChange, delegate() {
                foreach (FMVoice v in voices)
                    v.SetModFrequency(ind, ui_modFrequency[ind].value);
            });
            EventDelegate.Add(ui_modEnvelope[ind].OnValueChange, delegate() {
                foreach (FMVoice v in voices)
                    v.SetModEnvelope(ind, ui_modEnvelope[ind].value);
            });
            EventDelegate.Add(ui_modLFO[ind].OnValueChange, delegate() {
                foreach (FMVoice v in voices)
                    v.SetModLFO(ind, ui_modLFO[ind].value);
            });
        }
        for (int i = 0; i < 4; i++) {
        	int ind = i;
            EventDelegate.Add(ui_fm_envelope[ind].OnValueChange, delegate() {
                foreach (FMVoice v in voices)
                    v.mFMEnvelope.SetStageValue((Envelope.EnvelopeStage)(ind + 1), ui_fm_envelope[ind].value);
            });
            EventDelegate.Add(ui_volume_envelope[ind].OnValueChange, delegate() {
                foreach (FMVoice v in voices)
                    v.mVolumeEnvelope.SetStageValue((Envelope.EnvelopeStage)(ind + 1), ui_volume_envelope[ind].value);
            });
        }
        // Both LFO knobs recompute the same sum, 8 * coarse + fine, so either one changing sets
        // the full frequency. These handlers do not apply the mod slider scaling.
        EventDelegate.Add(ui_lfoCoarse.OnValueChange, delegate() {
            foreach (FMVoice v in voices)
                v.SetLFOFrequency(8 * ui_lfoCoarse.value + ui_lfoFine.value);
        });
        EventDelegate.Add(ui_lfoFine.OnValueChange, delegate() {
            foreach (FMVoice v in voices)
                v.SetLFOFrequency(8 * ui_lfoCoarse.value + ui_lfoFine.value);
        });
        EventDelegate.Add(ui_filterFreq.OnValueChange, delegate() {
            foreach (FMVoice v in voices)
                v.SetFilterCutoff(ui_filterFreq.value);
        });
        EventDelegate.Add(ui_filterRes.OnValueChange, delegate() {
            foreach (FMVoice v in voices)
                v.SetFilterResonance(ui_filterRes.value);
        });
    }
    
    // for initialization
    public void ResetOscMode()
    {
        ui_oscMode.normalSprite = oscSprites[oscMode];
        foreach (FMVoice v in voices)
            v.SetOscMode((Oscillator.OscillatorMode)oscMode);
    }
    
    /*
     * Goes through all available voices and returns the first
     * inactive voice it finds.
     * If all are busy, it returns null.
     */
    private FMVoice FindFreeVoice()
    {
        FMVoice voice = null;

        // Scans in index order and returns the lowest-numbered idle voice, so a busy voice is
        // never taken over.
        for (int i = 0; i < maxVoices; i++) {
            if (!voices[i].isActive) {
                voice = voices[i];
                break;
            }
        }
        
        return voice;
    }
    
    public void OnNoteOn(int noteNumber, float velocity)
    {
        FMVoice voice = FindFreeVoice();
        
        if (voice == null) return;
        
        // Clears the phase, envelopes and LFO phase left from the voice's previous note before the
        // new note's values are set.
        voice.Reset();
        
        voice.SetNoteNumber(noteNumber);
        voice.SetOctave(octave - 1);
        voice.SetVelocity(velocity);
        // SetNoteNumber zeroes the glide, so the current pitch slider and mod slider settings are
        // applied again to this voice.
        voice.SetGlide(2 * sld_pitch.value - 1);
        if (modLFO)
            voice.SetLFOFrequency(sld_mod.value * (8 * ui_lfoCoarse.value + ui_lfoFine.value));
        if (modFilter)
            voice.SetFilterCutoff(ui_filterFreq.value + (0.5f - ui_filterFreq.value) * sld_mod.value);
        if (modM2Level)
            voice.SetModLevel(1, ui_modLevel[1].value + (1f - ui_modLevel[1].value) * sld_mod.value);
        // first stage in the envelopes
        voice.mVolumeEnvelope.EnterStage(Envelope.EnvelopeStage.Attack);
        voice.mFMEnvelope.EnterStage(Envelope.EnvelopeStage.Attack);
        
        // The voice is marked active only after all its parameters are set and its envelopes have
        // started, so the audio thread never finds it active with its volume envelope off.
        voice.isActive = true;
    }
    
    public void OnNoteOff(int noteNumber)
    {
        foreach (FMVoice voice in voices) {
            // Every active voice holding this note number is released, and the voice stays active
            // until its volume envelope reaches Off.
            if (voice.isActive && voice.mNoteNumber == noteNumber) {
                voice.mVolumeEnvelope.EnterStage(Envelope.EnvelopeStage.Release);
                voice.mFMEnvelope.EnterStage(Envelope.EnvelopeStage.Release);
            }
        }
    }
    
    public void SetOctave(int octaveNumber)
    {
        octave = octaveNumber;
        lbl_octave.text = octave.ToString();
        foreach (FMVoice voice in voices) {
            voice.SetOctave(octave - 1);
            // Changing octave retunes all voices and sends each volume envelope into Release,
            // ending the notes that are sounding. The FM envelopes are not released here.
            voice.mVolumeEnvelope.EnterStage(Envelope.EnvelopeStage.Release);
        }
    }
    
    private float NextSample()
    {
        // Active voices are summed with no scaling, so the level grows with the number of voices
        // playing.
        output = 0f;

        for (int i = 0; i < maxVoices; i++)
            if (voices[i].isActive)
                output += voices[i].NextSample();
        return output;
    }
    
    void OnAudioFilterRead(float[] data, int channels)
    {
        // channels = number of channels in stream, should be 2
        // left/right alternates every index
        for (int i = 0; i < data.Length; i += channels) {
            // The same mixed sample goes to the left and right slots of the frame and into
            // outData.
            data[i] = data[i + 1] = outData[i / channels] = NextSample();
            if (recOutput) {
                // StopRecording copies the buffer on the main thread under the same lock.
                lock (buffer) {
                    buffer.Add(data[i]);
                    buffer.Add(data[i + 1]);
                }
            }
        }
    }
    
    public void StartRecording()
    {
        // The list is created before the flag is set, so the audio thread never sees recOutput
        // true before the new buffer exists. Each start discards the previous capture.
        buffer = new List<float>();
        recOutput = true;
    }
    
    public void StopRecording()
    {
        if (!recOutput) return;

        // Recordings shorter than MIN_REC_TIME are refused without stopping, so capture keeps
        // running. The buffer holds two floats per frame.
        if (buffer.Count < 2 * outputRate * MIN_REC_TIME) return;
        
        // Clearing the flag first stops the audio thread from appending more frames while the clip
        // is built.
        recOutput = false;
        // The frame count is half the interleaved sample count, e.g. 96000 floats at 48000 Hz
        // gives 48000 frames, one second of stereo. The lock keeps a frame the audio thread is
        // still adding from changing the count while it is copied.
        float[] data;
        lock (buffer) {
            record = AudioClip.Create("recorded", buffer.Count / 2, 2, outputRate, false, false);
            data = new float[buffer.Count];
            for (int i = 0; i < buffer.Count; i++)
                data[i] = buffer[i];
        }
        // The clip is filled from the copied array outside the lock, so the audio thread is not
        // held up by SetData.
        record.SetData(data, 0);
        
        // Listeners run only after the clip holds its data.
        if (EventDelegate.IsValid(onRecordFinished))
            EventDelegate.Execute(onRecordFinished);
    }
}
