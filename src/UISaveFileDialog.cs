using UnityEngine;

/// <summary>
/// Confirm-save pop-up; every close path shrinks it by reversing its TweenScale and then destroys
/// it.
/// </summary>
public class UISaveFileDialog : MonoBehaviour
{
	public UIButton mSave;
	public UIButton mCancel;
	public UIButton mBackgroud;
	public UILabel mSize;
	public UILabel mFree;
	private bool closing;

	// Use this for initialization
	void Start ()
	{
		// The save button also only closes the dialog here; it runs the same close path as cancel.
		EventDelegate.Add(mSave.onClick, delegate()
		                  {
			OnCancel();
		});
		mBackgroud.GetComponent<UIWidget>().SetAnchor(UIRoot.list [0].transform);
		if (mCancel != null) {
			EventDelegate.Add (mCancel.onClick, delegate () {
				OnCancel ();
			});
		}

		EventDelegate.Add(mBackgroud.onClick, delegate() {
			OnCancel ();
		});

		BackButton.AddAction(delegate() {
			OnCancel ();
		});
	}
	
	/// <summary>
	/// Saving is greyed out only when free space is positive and does not exceed size, e.g. size
	/// 250 with free 200 disables it, free 0 never does.
	/// </summary>
	public void SetLabelValue(float size, float free = 200) {
		mSize.text = string.Format ("{0:G4} MB", size);
		if (mFree) {
			mFree.text = string.Format ("{0:G4} MB", free);
		}
		if (free > 0 && size >= free) {
			mSave.state = UIButtonColor.State.Disabled;
		}
	}

	public void Close() {
		OnCancel ();
	}

	/// <summary>
	/// RemoveLastAction pops the back-button action pushed in Start, so a close that comes while
	/// the pop-up is already closing is ignored.
	/// </summary>
	private void OnCancel() {
		if (closing) return;
		closing = true;
		TweenScale t = GetComponent<TweenScale> ();
		GameObject refGO = this.gameObject;
		// refGO is captured so the object is destroyed only after the reverse tween finishes.
		EventDelegate.Add (t.onFinished, delegate () {
			Destroy (refGO);
		});
		BackButton.RemoveLastAction ();
		t.PlayReverse ();
	}
}
