using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A rotary control; value stays in 0..1 and OnValueChange runs whenever it changes.
/// </summary>
public class UIKnob : MonoBehaviour
{
    public List<EventDelegate> OnValueChange = new List<EventDelegate>();
    private float mValue;

    public float value
    {
        get { return mValue; }
        set
        {
            value = Mathf.Clamp(value, 0f, 1f);
            if (value == mValue) return;
            mValue = value;
            EventDelegate.Execute(OnValueChange);
        }
    }
}
