/*
 * Acts as one on-screen piano key. It works out its note number from its own and its parent's
 * object names, and turns press and drag messages into note-on and note-off calls on the FMSynth
 * found on the object named Camera. The pressedT flag makes repeated presses or drags send one
 * note-on and one note-off.
 */
using UnityEngine;

public class Key : MonoBehaviour
{
    private FMSynth core;
    private bool pressedT,
                 pressedK;
    private int noteNumber;
    // computer keyboard
    private readonly KeyCode[] keyboard1 = new KeyCode[] { KeyCode.Z, KeyCode.S, KeyCode.X, KeyCode.D, KeyCode.C, KeyCode.V, KeyCode.G, KeyCode.B, KeyCode.H,
        KeyCode.N, KeyCode.J, KeyCode.M, KeyCode.Comma, KeyCode.L, KeyCode.Period, KeyCode.Semicolon, KeyCode.Slash, KeyCode.RightShift };

    void Start()
    {
        core = GameObject.Find("Camera").GetComponent<FMSynth>();
        // Both names must parse as integers. A parent named "2" with a key named "5" gives note 12
        // * 2 + 5 = 29.
        int octaveBlock = int.Parse(transform.parent.name);
        int semitone = int.Parse(gameObject.name);
        noteNumber = 12 * octaveBlock + semitone;
    }

    // tap handling
    private void OnPress(bool isDown)
    {
        if (isDown)
            Press();
        else
            Unpress();
    }
    
    private void OnDragOver()
    {
        // Dragging onto a key plays it and dragging off releases it, so sliding across the keys
        // plays each one in turn.
        Press();
    }
    
    private void OnDragOut()
    {
        Unpress();
    }

    private void Press()
    {
        if (!pressedT) {
            pressedT = true;
            // Every tap plays at a fixed velocity of 0.25.
            core.OnNoteOn(noteNumber, 0.25f);
        }
    }
    
    private void Unpress()
    {
        if (pressedT) {
            pressedT = false;
            core.OnNoteOff(noteNumber);
        }
    }
    
    private bool CheckColliderHit()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        
        if (Physics.Raycast(ray, out hit)) {
            if (hit.collider == collider) {
                return true;
            }
        }

        return false;
    }
}
