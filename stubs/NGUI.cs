// Small working replacement for the NGUI widgets that the scripts call, written from their
// calls; NGUI itself can't be had here. Global namespace, as NGUI's. No drawing: a widget
// holds its state, and the host sends it the input (UIButton's OnClick) that NGUI would.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	private readonly Callback callback;

	public EventDelegate(Callback callback)
	{
		this.callback = callback;
	}

	public static void Add(List<EventDelegate> list, Callback callback)
	{
		list.Add(new EventDelegate(callback));
	}

	/// <summary>Runs every callback, in the order they were added.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		for (int i = 0; i < list.Count; i++)
			list[i].callback();
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		return list != null && list.Exists(d => d.callback != null);
	}
}

public class UIWidget : MonoBehaviour
{
	public Transform anchor;

	public void SetAnchor(Transform target)
	{
		anchor = target;
	}
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public State state = State.Normal;
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string normalSprite;

	/// <summary>A tap on the button; a disabled (greyed) button ignores it.</summary>
	void OnClick()
	{
		if (state != State.Disabled)
			EventDelegate.Execute(onClick);
	}
}

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	void Awake()
	{
		list.Add(this);
	}
}

public class UISlider : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	private float mValue;

	/// <summary>0..1; setting a new value runs onChange.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			value = Mathf.Clamp(value, 0f, 1f);
			if (value == mValue) return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}
}

/// <summary>
/// Scales its object. There are no frames here, so a play ends at once: PlayReverse sets the
/// scale back to from, then runs onFinished.
/// </summary>
public class TweenScale : MonoBehaviour
{
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public Vector3 from, value;

	public void PlayReverse()
	{
		value = from;
		EventDelegate.Execute(onFinished);
	}
}
