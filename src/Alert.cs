/*
 * Shows a modal alert with a header, an icon sprite and a message when an "Alert" event with three
 * strings arrives, playing its scale and dim tweens forward; Close just hides it again.
 */
using UnityEngine;

public class Alert : MonoBehaviour 
{
	public UILabel header;
	public UISprite icon;
	public UILabel label;

	public TweenScale tween;
	public TweenAlpha dimTween;

	#region MonoBehaviour
	void Start()
	{
		Messenger.AddListener<string,string,string>("Alert", OnAlert);

		tween.transform.localScale = Vector3.zero;
		gameObject.SetActive(false);
	}

	void OnAlert(string _header, string _icon, string _message)
	{
		gameObject.SetActive(true);
		tween.PlayForward();
		dimTween.PlayForward();

		header.text = _header;
		icon.spriteName = _icon;
		icon.MakePixelPerfect();
		label.text = _message;
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
	#endregion
}
