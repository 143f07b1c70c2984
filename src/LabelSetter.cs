/*
 * Sets label text from the Messenger event named by message, or with a colour from
 * message+"Colour". Plain text goes to a TextMeshPro if one is present, else to a ColorizedLabel,
 * else to the UILabel in white. The colour variant skips TextMeshPro and ignores the colour when a
 * ColorizedLabel exists.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LabelSetter : MonoBehaviour {
	public string message;
	private UILabel label;
	private TextMeshPro tmpLabel;
	private ColorizedLabel colorized;

	private void Awake() {
		label = GetComponent<UILabel>();
		tmpLabel = GetComponent<TextMeshPro>();
		colorized = GetComponent<ColorizedLabel>();
		Messenger.AddListener<string>(message, OnSet);
		Messenger.AddListener<string, Color>(message + "Colour", OnSet);
	}

	private void OnDestroy() {
		Messenger.RemoveListener<string>(message, OnSet);
		Messenger.RemoveListener<string, Color>(message + "Colour", OnSet);
	}

	private void OnSet(string text) {
		if(tmpLabel != null) {
			tmpLabel.text = text;
		} else if (colorized == null) {
			label.text = text;
			label.color = Color.white;
		} else {
			colorized.Set(text);
		}
	}

	private void OnSet(string text, Color color) {
		if (colorized == null) {
			label.text = text;
			label.color = color;
		} else {
			colorized.Set(text);
		}
	}
}
