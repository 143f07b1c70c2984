// Stand-in for NGUI's controls (UIButton, UIToggle, UIInput, UIProgressBar, UISlider, UIEventTrigger, UILocalize): they hold state and run their EventDelegate lists.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	public static UIButton current;

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] string mNormalSprite;
	[SerializeField] string mPressedSprite;
	[SerializeField] bool mIsEnabled = true;
	Color mDefaultColor;
	bool mInitDone = false;
	State mState = State.Normal;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	public Color defaultColor
	{
		get { Init(); return mDefaultColor; }
		set { Init(); mDefaultColor = value; }
	}

	public string normalSprite
	{
		get { Init(); return mNormalSprite; }
		set
		{
			Init();
			mNormalSprite = value;
			if (mState == State.Normal) SetSprite(value);
		}
	}

	public string pressedSprite
	{
		get { return mPressedSprite; }
		set
		{
			mPressedSprite = value;
			if (mState == State.Pressed) SetSprite(value);
		}
	}

	public bool isEnabled
	{
		get
		{
			if (!enabled || !mIsEnabled) return false;
			Collider col = GetComponent<Collider>();
			if (col != null && !col.enabled) return false;
			Collider2D c2d = GetComponent<Collider2D>();
			return c2d == null || c2d.enabled;
		}
		set
		{
			mIsEnabled = value;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			Collider2D c2d = GetComponent<Collider2D>();
			if (c2d != null) c2d.enabled = value;
			SetState(value ? State.Normal : State.Disabled, true);
		}
	}

	UIWidget targetWidget
	{
		get { return tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null; }
	}

	void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = targetWidget;
		mDefaultColor = w != null ? w.color : Color.white;
		UISprite sprite = w as UISprite;
		if (sprite != null && string.IsNullOrEmpty(mNormalSprite)) mNormalSprite = sprite.spriteName;
	}

	protected virtual void Awake()
	{
		Init();
	}

	void SetSprite(string sp)
	{
		UISprite sprite = targetWidget as UISprite;
		if (sprite != null && !string.IsNullOrEmpty(sp)) sprite.spriteName = sp;
	}

	public void SetState(State state, bool instant)
	{
		Init();
		mState = state;
		UpdateColor(instant);
		switch (state)
		{
			case State.Pressed: SetSprite(string.IsNullOrEmpty(mPressedSprite) ? mNormalSprite : mPressedSprite); break;
			default: SetSprite(mNormalSprite); break;
		}
	}

	public void UpdateColor(bool instant)
	{
		Init();
		// NGUI tweens the widget to the state colour over the button's duration unless instant is
		// set; this stub ignores instant and sets the colour at once.
		UIWidget w = targetWidget;
		if (w == null) return;
		switch (mState)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = mDefaultColor; break;
		}
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : (UICamera.hoveredObject == gameObject ? State.Hover : State.Normal), false);
	}

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onClick);
			}
			finally
			{
				current = null;
			}
		}
	}
}

public class UIToggle : MonoBehaviour
{
	public static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;

	public int group = 0;
	public UIWidget activeSprite;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] bool startsActive = false;
	bool mIsActive = false;
	bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else Set(value);
		}
	}

	protected virtual void OnEnable()
	{
		list.Add(this);
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	protected virtual void Start()
	{
		if (mStarted) return;
		mStarted = true;
		mIsActive = startsActive;
		if (activeSprite != null) activeSprite.alpha = mIsActive ? 1f : 0f;
	}

	protected virtual void OnClick()
	{
		if (enabled && (!value || group == 0 || optionCanBeNone)) value = !value;
	}

	public void Set(bool state)
	{
		if (!mStarted)
		{
			startsActive = state;
			return;
		}
		if (mIsActive == state) return;
		if (group != 0 && state)
		{
			foreach (UIToggle other in list.ToArray())
			{
				if (other != this && other.group == group) other.Set(false);
			}
		}
		mIsActive = state;
		// NGUI fades the active sprite with a short tween unless instantTween is set; this stub
		// sets its alpha at once.
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		UIToggle previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = previous;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public static UIInput current;

	public UILabel label;
	public int characterLimit = 0;
	public bool selectAllTextOnFocus = true;
	public OnValidate onValidate;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mValue;
	string mDefaultText = "";

	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue ?? ""; }
		set
		{
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			UIInput previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = previous;
			}
		}
	}

	// Typing: each character passes through onValidate (a zero char is refused), as the on-screen keyboard's input would.
	public void Insert(string text)
	{
		string result = value;
		foreach (char c in text)
		{
			// NGUI inserts at the caret, replacing any selection, and applies its validation
			// setting too; this stub appends at the end and only calls onValidate.
			char ch = onValidate != null ? onValidate(result, result.Length, c) : c;
			if (ch != 0) result += ch;
		}
		value = result;
	}

	void UpdateLabel()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
	}
}

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
			// NGUI uses fillAmount only for a Filled sprite and otherwise resizes the foreground;
			// this stub sets fillAmount on any UIBasicSprite.
			if (sprite != null) sprite.fillAmount = v;
			UIProgressBar previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = previous;
			}
		}
	}
}

/// <summary>
/// NGUI's UISlider changes its value on presses, drags and keys; this empty stub takes no input.
/// </summary>
public class UISlider : UIProgressBar
{
}

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void Run(List<EventDelegate> list)
	{
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = null;
		}
	}

	void OnPress(bool pressed)
	{
		Run(pressed ? onPress : onRelease);
	}

	void OnClick()
	{
		Run(onClick);
	}
}

public class UILocalize : MonoBehaviour
{
	// The game's Localization lives in the game itself; whoever starts the game may point this at it.
	public static Func<string, string> localize;

	public string key;

	bool mStarted = false;

	public string value
	{
		set
		{
			// NGUI also fills a UIInput's defaultText or a UISprite's spriteName; this stub only
			// writes a UILabel's text.
			UILabel label = GetComponent<UILabel>();
			if (label != null) label.text = value;
		}
	}

	protected virtual void OnEnable()
	{
		if (mStarted) OnLocalize();
	}

	protected virtual void Start()
	{
		mStarted = true;
		OnLocalize();
	}

	void OnLocalize()
	{
		if (localize != null && !string.IsNullOrEmpty(key)) value = localize(key);
	}
}
