/*
 * Displays an integer on a UILabel, or failing that a TextMeshPro text, taken either from a named
 * value or from a consumable's quantity. With a key it subscribes to "Set_"+key and reads the
 * starting value through "GetInt"; otherwise it follows the consumable's callback. The keyed
 * listener is dropped when the scene fades out and added again on the next scene load.
 */
using DG.Tweening;
using DisableLogging;
using TMPro;
using UnityEngine;

public class IntPropLabel : MonoBehaviour {
	private UILabel label;
	public UILabel Label {
		get {
			if (label == null && gameObject != null) {
				label = gameObject.GetComponent<UILabel>();
			}
			return label;
		}
	}
	private TextMeshPro tmPro;
	public TextMeshPro tmProLabel {
		get {
			if (tmPro == null && gameObject != null) {
				tmPro = gameObject.GetComponent<TextMeshPro>();
			}
			return tmPro;
		}
	}

	public string key;
	public bool format;
	public bool animated;
	public float animationTime;

	public ConsumableData consumable;

	private int currentValue;
	private int targetValue;

	private int scrollDiff;

	private float scrollDelay;
	private bool scrolling = false;
	private bool listenerSet;

	void Awake() {
		label = GetComponent<UILabel>();
		if (label == null) {
			tmPro = GetComponent<TextMeshPro>();
		}

		SetMessage();
	}

	void OnLeaving() {
		if (listenerSet) {
			Messenger.RemoveListener<int>("Set_" + key, UpdateLabel);
			listenerSet = false;
		}
	}

	// Called whenever a new scene is loaded
	void OnLevelWasLoaded() {
		SetMessage();
		Messenger.AddListener("SceneFadingOut", OnLeaving);

		if (!string.IsNullOrEmpty(key)) {
			OnUpdate(Messenger.Request<int, string>("GetInt", key));
		}
	}

	void OnDestroy() {
		if (consumable != null) {
			consumable.callback -= OnChanged;
		}
		if (listenerSet) {
			Messenger.RemoveListener<int>("Set_" + key, UpdateLabel);
			listenerSet = false;
		}
		Messenger.RemoveListener("SceneFadingOut", OnLeaving);
		DOTween.Kill(this);
	}

	void SetMessage() {
		// A key takes precedence. The consumable callback is hooked only when the key branch
		// doesn't run, and removing it before adding keeps a single subscription.
		if (!listenerSet && !string.IsNullOrEmpty(key)) {
			Messenger.AddListener<int>("Set_" + key, UpdateLabel);
			listenerSet = true;
		} else if (consumable != null) {
			consumable.callback -= OnChanged;
			consumable.callback += OnChanged;
		}
	}

	void OnUpdate(int value) {
		// With format on, "n0" adds group separators, e.g. 12345 becomes "12,345" in an English
		// culture. currentValue is the start point for Animate.
		string text = format ? value.ToString("n0") : value.ToString();
		var label = Label;
		if (label) {
			label.text = text;
		} else if (tmProLabel != null) {
			tmProLabel.text = text;
		}
		currentValue = value;
	}

	void OnEnable() {
		if (!string.IsNullOrEmpty(key)) {
			OnUpdate(Messenger.Request<int, string>("GetInt", key));
		}
	}

	void UpdateLabel(int target) {
		if (!string.IsNullOrEmpty(key)) {
			// Without a key the pushed value is ignored and the consumable's quantity is shown
			// instead.
			targetValue = target;
			if (animated) {
				Animate();
			} else {
				OnUpdate(targetValue);
			}
		} else if (consumable != null) {
			OnUpdate(consumable.Quantity);
		}
	}

	protected virtual Tween Animate() {
		// Kills the running count without completing it and tweens linearly from the shown value.
		// Each step goes through OnUpdate, so a new target mid-animation continues from the number
		// on screen.
		DOTween.Kill(this, false);
		return DOTween.To(() => currentValue, v => OnUpdate(v), targetValue, animationTime)
			.SetEase(Ease.Linear)
			.SetId(this);
	}

	public void SetKey(string k) {
		key = k;
		SetMessage();

		if (!string.IsNullOrEmpty(key)) {
			OnUpdate(Messenger.Request<int, string>("GetInt", key));
		}
	}

	public void SetConsumable(ConsumableData data) {
		if (consumable != null) {
			consumable.callback -= OnChanged;
		}
		consumable = data;
		SetMessage();
		OnUpdate(consumable.Quantity);
	}

	private void OnChanged(ConsumableData data) {
		OnUpdate(data.Quantity);
	}
}
