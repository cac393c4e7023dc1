using UnityEngine;

/// <summary>
/// Message pop-up; tapping the body, the background or pressing back all close it.
/// </summary>
public class UITextPopup : MonoBehaviour
{
	public UILabel mTextLabel;
	public UIButton mBody;
	public UIButton mBackgroud;
	private bool closing;

	void Start ()
	{
		mBackgroud.GetComponent<UIWidget>().SetAnchor(UIRoot.list [0].transform);
		EventDelegate.Add (mBody.onClick, delegate () {
			Close ();
		});
		EventDelegate.Add(mBackgroud.onClick, delegate() {
			Close ();
		});
		BackButton.AddAction(delegate() {
			Close ();
		});
	}

	public void SetMessage(string text) {
		mTextLabel.text = text;
	}

	public void Close() {
		OnCancel ();
	}

	/// <summary>
	/// Closing twice would pop another pop-up's back action and stack a second destroy callback,
	/// so a close that comes while the pop-up is already closing is ignored.
	/// </summary>
	private void OnCancel() {
		if (closing) return;
		closing = true;
		TweenScale t = GetComponent<TweenScale> ();
		GameObject refGO = this.gameObject;
		EventDelegate.Add (t.onFinished, delegate () {
			Destroy (refGO);
		});
		BackButton.RemoveLastAction ();
		t.PlayReverse ();
	}
}
