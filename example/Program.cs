// The start: a console program that does Unity's part for the synthesizer's scripts and no more.
// It builds the scene the scripts expect, runs Awake and Start, turns each line of standard input
// into the event Unity and NGUI would send, pulls the audio as Unity's audio thread does and
// writes it to the WAV file named by its argument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds one whole scene: the synth on the Camera object, 24 key objects, the widgets the synth
/// reads and every pop-up opened. Objects go into UnityEngine's static list, so a second Scene in
/// the same process adds to the first, and lookups by name return the newest object of that name.
/// </summary>
public class Scene
{
    public readonly FMSynth synth;
    public readonly GameObject[,] keys = new GameObject[2, 12];
    public readonly List<GameObject> popups = new List<GameObject>();
    // everything the audio thread pulled, interleaved stereo
    public readonly List<float> output = new List<float>();
    private readonly GameObject camera, back;
    /// <summary>
    /// Filled by the onRecordFinished callback and cleared by Handle once reported, so each
    /// finished clip appears on exactly one output line.
    /// </summary>
    private string clip;

    public Scene()
    {
        Add<UIRoot>("UI Root");
        back = Add<BackButton>("BackButton").gameObject;
        camera = new GameObject("Camera");
        // AddComponent runs FMSynth's Awake here, before any of the ui fields below are attached;
        // the Start sent at the end of the constructor is the first call that sees them.
        synth = camera.AddComponent<FMSynth>();
        synth.ui_oscMode = Add<UIButton>("ui_oscMode");
        synth.ui_filter = Add<UIKnob>("ui_filter");
        synth.ui_lfo = Add<UIKnob>("ui_lfo");
        synth.ui_modLevel = Knobs("ui_modLevel", 2);
        synth.ui_modFrequency = Knobs("ui_modFrequency", 2);
        synth.ui_modEnvelope = Knobs("ui_modEnvelope", 2);
        synth.ui_modLFO = Knobs("ui_modLFO", 2);
        synth.ui_fm_envelope = Knobs("ui_fm_envelope", 4);
        synth.ui_volume_envelope = Knobs("ui_volume_envelope", 4);
        synth.ui_lfoCoarse = Add<UIKnob>("ui_lfoCoarse");
        synth.ui_lfoFine = Add<UIKnob>("ui_lfoFine");
        synth.ui_filterFreq = Add<UIKnob>("ui_filterFreq");
        synth.ui_filterRes = Add<UIKnob>("ui_filterRes");
        synth.sld_pitch = Add<UISlider>("sld_pitch");
        // Sliders start at 0; 0.5 is the centre, where the tests expect no pitch bend.
        synth.sld_pitch.value = 0.5f;
        synth.sld_mod = Add<UISlider>("sld_mod");
        synth.btn_octMinus = Add<UIButton>("btn_octMinus");
        synth.btn_octPlus = Add<UIButton>("btn_octPlus");
        synth.lbl_octave = Add<UILabel>("lbl_octave");
        synth.lbl_octave.text = synth.octave.ToString();
        // the record buttons, wired in the scene as the inspector would
        EventDelegate.Add(Add<UIButton>("btn_record").onClick, synth.StartRecording);
        EventDelegate.Add(Add<UIButton>("btn_stop").onClick, synth.StopRecording);
        // The callback only stores the text; Handle appends it to the report of the line that
        // finished the recording.
        EventDelegate.Add(synth.onRecordFinished, delegate() {
            clip = string.Format(CultureInfo.InvariantCulture, "clip {0:0.00} s, {1} ch, {2} Hz",
                synth.record.length, synth.record.channels, synth.record.frequency);
        });
        // Key names repeat across the two blocks, so keys are reached through the keys array and
        // not by name.
        for (int block = 0; block < 2; block++) {
            GameObject parent = new GameObject(block.ToString());
            for (int key = 0; key < 12; key++)
                keys[block, key] = Add<Key>(key.ToString(), parent.transform).gameObject;
        }
        camera.SendMessage("Start");
        foreach (GameObject key in keys)
            key.SendMessage("Start");
        synth.ResetOscMode();
    }

    private static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Names the knobs as ui_modLevel[0], ui_modLevel[1] and so on, which is how the set command
    /// reaches a single knob.
    /// </summary>
    private static UIKnob[] Knobs(string name, int count)
    {
        UIKnob[] knobs = new UIKnob[count];
        for (int i = 0; i < count; i++)
            knobs[i] = Add<UIKnob>(name + "[" + i + "]");
        return knobs;
    }

    /// <summary>Handles one line of input and returns what the user would see, or null for a blank or # line.</summary>
    public string Handle(string line)
    {
        // A null separator array splits on any whitespace, and empty words are dropped, so "press
        // 0 9" gives press, 0, 9.
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return null;
        string extra = "";
        // Missing words raise IndexOutOfRangeException, and unparsable numbers or unknown names
        // raise FormatException; both end at the catch below, while other exception types pass on
        // to the caller.
        try {
            switch (w[0]) {
                case "press":
                case "release":
                    // One branch serves both words: OnPress gets true for press and false for
                    // release.
                    Key(w, 1).SendMessage("OnPress", w[0] == "press");
                    break;
                case "slide":
                    // Both keys are looked up before either message goes out, and the old key gets
                    // OnDragOut before the new one gets OnDragOver.
                    GameObject from = Key(w, 1), to = Key(w, 3);
                    from.SendMessage("OnDragOut");
                    to.SendMessage("OnDragOver");
                    break;
                case "click":
                    // Find returns the newest object of that name; a Disabled button ignores the
                    // click.
                    Find<UIButton>(w[1]).gameObject.SendMessage("OnClick");
                    break;
                case "set":
                    float value = Number(w[2]);
                    // A knob is tried first, otherwise the object must hold a UISlider. Both clamp
                    // to 0..1 and run their callbacks only when the value actually changes.
                    if (Find<MonoBehaviour>(w[1]) is UIKnob knob)
                        knob.value = value;
                    else
                        Find<UISlider>(w[1]).value = value;
                    break;
                case "toggle":
                    bool on = w[2] == "on";
                    if (w[1] == "modLFO") synth.modLFO = on;
                    else if (w[1] == "modFilter") synth.modFilter = on;
                    else if (w[1] == "modM2Level") synth.modM2Level = on;
                    else throw new FormatException();
                    break;
                case "save":
                    OpenSave(Number(w[1]), Number(w[2]));
                    break;
                case "message":
                    // The text is the rest of the line after the command word, with inner spaces
                    // kept: "message  hello  world" gives "hello  world".
                    OpenMessage(line.Trim().Substring(w[0].Length).Trim());
                    break;
                case "back":
                    // Escape counts as down for this one Update only, then is cleared so later
                    // checks read no key.
                    Input.keyDown = KeyCode.Escape;
                    back.SendMessage("Update");
                    Input.keyDown = KeyCode.None;
                    break;
                case "run":
                    extra = string.Format(CultureInfo.InvariantCulture, " | peak {0:0.000}", Peak(Run(Number(w[1]))));
                    break;
                default:
                    throw new FormatException();
            }
        } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
            return "can't read, skipped: " + line;
        }
        if (clip != null) {
            extra += " | " + clip;
            clip = null;
        }
        if (synth.recOutput)
            extra += " | recording";
        // Object's implicit bool is false for destroyed objects, so closed pop-ups drop out of the
        // report while staying in the list.
        List<GameObject> open = popups.FindAll(p => p);
        return string.Format("[{0}] octave {1} | wave {2} | pop-ups: {3}{4}", line.Trim(), synth.lbl_octave.text,
            synth.ui_oscMode.normalSprite, open.Count == 0 ? "none" : string.Join(", ", open.ConvertAll(Describe)), extra);
    }

    private GameObject Key(string[] w, int at)
    {
        // The block comes first (0 or 1), then the key (0 to 11); anything else indexes outside
        // the array.
        return keys[int.Parse(w[at]), int.Parse(w[at + 1])];
    }

    private static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Takes the newest live object of that name and its first component of type T. A missing
    /// object or component becomes a FormatException, so Handle skips the line.
    /// </summary>
    private static T Find<T>(string name) where T : class
    {
        GameObject go = GameObject.Find(name);
        T c = go == null ? null : go.GetComponent<T>();
        if (c == null) throw new FormatException();
        return c;
    }

    /// <summary>
    /// Only save dialogs and message pop-ups are opened here, so anything without a
    /// UISaveFileDialog is read as a message pop-up.
    /// </summary>
    private static string Describe(GameObject popup)
    {
        UISaveFileDialog save = popup.GetComponent<UISaveFileDialog>();
        if (save)
            return string.Format("{0} (size {1}, free {2}, save {3})", popup.name, save.mSize.text, save.mFree.text, save.mSave.state);
        return string.Format("{0} ({1})", popup.name, popup.GetComponent<UITextPopup>().mTextLabel.text);
    }

    // Instantiating a pop-up's prefab: the object with its TweenScale and a background button
    // anchored by the pop-up's Start.
    private GameObject Popup(string kind, out UIButton background)
    {
        // The number counts every pop-up ever opened, closed ones included, so the first save
        // dialog is save1 and its buttons are save1.save and save1.cancel.
        GameObject go = new GameObject(kind + (popups.Count + 1));
        go.AddComponent<TweenScale>();
        background = Add<UIButton>(go.name + ".background", go.transform);
        background.gameObject.AddComponent<UIWidget>();
        popups.Add(go);
        return go;
    }

    public UISaveFileDialog OpenSave(float size, float free)
    {
        GameObject go = Popup("save", out UIButton background);
        UISaveFileDialog dialog = go.AddComponent<UISaveFileDialog>();
        dialog.mBackgroud = background;
        dialog.mSave = Add<UIButton>(go.name + ".save", go.transform);
        dialog.mCancel = Add<UIButton>(go.name + ".cancel", go.transform);
        dialog.mSize = Add<UILabel>(go.name + ".size", go.transform);
        dialog.mFree = Add<UILabel>(go.name + ".free", go.transform);
        dialog.SetLabelValue(size, free);
        go.SendMessage("Start");
        return dialog;
    }

    public UITextPopup OpenMessage(string text)
    {
        GameObject go = Popup("message", out UIButton background);
        UITextPopup popup = go.AddComponent<UITextPopup>();
        popup.mBackgroud = background;
        popup.mBody = Add<UIButton>(go.name + ".body", go.transform);
        popup.mTextLabel = Add<UILabel>(go.name + ".text", go.transform);
        popup.SetMessage(text);
        go.SendMessage("Start");
        return popup;
    }

    /// <summary>Pulls whole stereo buffers, as Unity's audio thread does, and returns the left channel.</summary>
    public float[] Run(float seconds)
    {
        int frames = synth.bufferSize;
        // Rounds up to whole buffers: 0.6 s at 48000 Hz with 1024 frames per buffer is 28.125, so
        // 29 buffers, 29696 frames.
        int buffers = (int)Math.Ceiling(seconds * AudioSettings.outputSampleRate / frames);
        float[] left = new float[buffers * frames];
        float[] data = new float[2 * frames];
        for (int b = 0; b < buffers; b++) {
            camera.SendMessage("OnAudioFilterRead", data, 2);
            for (int i = 0; i < frames; i++)
                left[b * frames + i] = data[2 * i];
            // The whole interleaved buffer, both channels, goes to output for the WAV file, while
            // only the left channel is returned.
            output.AddRange(data);
        }
        return left;
    }

    public static float Peak(float[] samples)
    {
        // Returns 0 for an empty or all-zero array; the tests read an exact 0 as silence.
        float peak = 0f;
        foreach (float s in samples)
            peak = Math.Max(peak, Math.Abs(s));
        return peak;
    }

    /// <summary>The loudspeaker: 16-bit stereo PCM.</summary>
    public void WriteWav(string path)
    {
        // output.Count counts the samples of both channels, and each is written as two bytes.
        int rate = AudioSettings.outputSampleRate, bytes = 2 * output.Count;
        using (BinaryWriter w = new BinaryWriter(File.Create(path))) {
            w.Write("RIFF"u8);
            // The RIFF size is the file length minus the 8-byte RIFF header: 36 bytes of header
            // after it plus the data.
            w.Write(36 + bytes);
            w.Write("WAVEfmt "u8);
            // The fmt chunk holds 16 bytes: PCM format 1, 2 channels, sample rate, byte rate 4 ×
            // rate (192000 at 48000 Hz), 4 bytes per frame and 16 bits. BinaryWriter writes
            // little-endian, as WAV needs.
            w.Write(16);
            w.Write((short)1);
            w.Write((short)2);
            w.Write(rate);
            w.Write(4 * rate);
            w.Write((short)4);
            w.Write((short)16);
            w.Write("data"u8);
            w.Write(bytes);
            foreach (float s in output)
                w.Write((short)(Math.Clamp(s, -1f, 1f) * 32767));
        }
    }
}

public static class Program
{
    /// <summary>
    /// Exits with 2 unless there is exactly one argument, the WAV path.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length != 1) {
            Console.Error.WriteLine("usage: dotnet run --project example -- out.wav < session.txt");
            return 2;
        }
        Scene scene = new Scene();
        string line;
        // Every line is handled before the file is written, so the WAV holds the audio of all run
        // commands in order.
        while ((line = Console.ReadLine()) != null) {
            string seen = scene.Handle(line);
            if (seen != null)
                Console.WriteLine(seen);
        }
        scene.WriteWav(args[0]);
        return 0;
    }
}
