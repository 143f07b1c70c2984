using UnityEngine;

/// <summary>
/// Fits a speech bubble label to its text, up to 600 wide, and places it beside the speaker.
/// </summary>
public class DynamicLabelResize : MonoBehaviour {

	public enum CharacterPosition {
		Right,
		Left
	}

	private const int MAX_LENGTH = 600;

	public UILabel label;
	public UISprite sprite;
	public UISprite highlight;
	public Bounds bounds;
	public GameObject speechAnchor;
	public CharacterPosition charPos;

	private float cachedY;

	void Awake() {
		label = GetComponent<UILabel>();

		sprite.SetAnchor(label.transform);
		sprite.updateAnchors = UIWidget.AnchorUpdate.OnUpdate;
		highlight.updateAnchors = UIWidget.AnchorUpdate.OnUpdate;

		cachedY = transform.position.y;
		label.overflowMethod = UILabel.Overflow.ResizeHeight;
	}

	public void ResizeTextField() {
		// make sure label is referenced
		if (!label) {
			Awake();
		}

		// make sure there's no trailing whitespace
		label.text = label.text.Trim();

		// find the maximum printable bounds
		int width;
		// Measures the text wrapped at the maximum width, then fixes the size and keeps
		// height-only growth so long text wraps.
		label.width = width = MAX_LENGTH;
		label.overflowMethod = UILabel.Overflow.ResizeHeight;
		label.UpdateNGUIText();
		string wrappedText;
		NGUIText.WrapText(label.text, out wrappedText);
		Vector2 bounds = NGUIText.CalculatePrintedSize(wrappedText);

		// set the width and height
		label.width = (int)bounds.x;
		label.height = (int)bounds.y;
		label.overflowMethod = UILabel.Overflow.ResizeHeight;

		// set the character's position
		if (charPos == CharacterPosition.Right) {
			// Speaker on the right: the label's right edge sits on the anchor, so its left edge is
			// anchor x minus width.
			label.gameObject.transform.localPosition = new Vector3(speechAnchor.transform.localPosition.x - label.width, speechAnchor.transform.localPosition.y, 0f);
		} else if (charPos == CharacterPosition.Left) {
			label.gameObject.transform.localPosition = new Vector3(speechAnchor.transform.localPosition.x, speechAnchor.transform.localPosition.y, 0f);
		}

		// slight delay to update the anchors
		Invoke("UpdateAnchors", 0.025f);
	}

	private void UpdateAnchors() {
		sprite.UpdateAnchors();
		highlight.UpdateAnchors();
	}
}
