/*
 * Animates an XP-style progress bar on a UISlider and turns full bars into level-ups. On each
 * level load it subscribes to Set_ messages for its save and level keys, sets xpToNext from the
 * stored level through the subclass's AmountToNextLevel, and restores the bar. MoveSlider records
 * the newest XP and starts Slide, which fills the bar, subtracts xpToNext, broadcasts a level
 * increment each time the bar fills, and saves. An optional overflow key holds the bar full after
 * a level-up.
 */
using System.Collections;
using System.Text;
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public abstract class BarFill : MonoBehaviour
{
	private UISlider Slider
	{
		get
		{
			if (this.slider == null)
			{
				this.slider = base.GetComponent<UISlider>();
			}
			return this.slider;
		}
	}

	private void Awake()
	{
		// Registered in Awake so other components can request this bar through "GetBarFill" from
		// the start.
		Messenger.AddListener<BarFill>("GetBarFill", new RequestCallback<BarFill>(this.GetBarFill));
	}

	protected virtual void Start()
	{
		this.slider = base.GetComponent<UISlider>();
		if (!this.showProgressLabel && this.label != null)
		{
			this.label.gameObject.SetActive(false);
		}
	}

	protected virtual void OnLevelWasLoaded()
	{
		Messenger.AddListener<int>("Set_" + this.saveKey, new Callback<int>(this.MoveSlider));
		Messenger.AddListener<int>("Set_" + this.levelKey, new Callback<int>(this.NextLevel));
		int level = MonoSingleton<SaveManager>.Instance.Get<int>(this.levelKey);
		this.NextLevel(level);
		this.overflowing = false;
		if (!string.IsNullOrEmpty(this.overflowKey))
		{
			int overflowFlag = MonoSingleton<SaveManager>.Instance.Get<int>(this.overflowKey);
			this.overflowing = (overflowFlag != 0);
		}
		// With the overflow flag set, the bar shows full while current is reset to 0.
		if (this.overflowing)
		{
			this.Slider.value = 1f;
			this.current = 0;
		}
		else
		{
			this.current = Messenger.Request<int, string>("GetInt", this.saveKey);
			// For example, 40 saved against an xpToNext of 100 gives a slider value of 0.4.
			float num = (float)this.current / (float)this.xpToNext;
			this.Slider.value = num;
		}
		if (this.label)
		{
			this.label.text = string.Format("{0}/{1}", this.current, this.xpToNext);
		}
	}

	public string ProgressText
	{
		get
		{
			return string.Format("{0}/{1}", MonoSingleton<SaveManager>.Instance.Get<int>(this.saveKey), this.xpToNext);
		}
	}

	public float Value
	{
		get
		{
			return this.slider.value;
		}
	}

	private IEnumerator Slide()
	{
		// Waiting to the end of the frame means several MoveSlider calls in one frame collapse
		// into one: only the last latestXp is read.
		yield return new WaitForEndOfFrame();
		int xp = this.latestXp;
		if (this.slider == null)
		{
			this.slider = base.GetComponent<UISlider>();
		}
		if (this.slideDelay > 0f)
		{
			yield return new WaitForSeconds(this.slideDelay);
		}
		for (;;)
		{
			if (this.overflowing)
			{
				this.slider.value = 1f;
				this.current = 0;
				this.sliding = false;
				if (xp < this.xpToNext)
				{
					break;
				}
			}
			else
			{
				// Worked example: current 40, xp 130, xpToNext 100, speed 1. The target is capped
				// at 100 (1.0), so length is 0.6 and the fill takes 0.6 seconds before the
				// level-up step runs with 30 left over.
				int targetXp = Mathf.Min(xp, this.xpToNext);
				float targetPct = (float)targetXp / (float)this.xpToNext;
				float currentPct = (float)this.current / (float)this.xpToNext;
				float length = targetPct - currentPct;
				float targetTime = length / this.sliderSpeed;
				float time = 0f;
				while (time < targetTime)
				{
					this.slider.value = currentPct + length * (time / targetTime);
					this.current = (int)(this.slider.value * (float)targetXp);
					if (this.label)
					{
						this.sb.Length = 0;
						this.sb.AppendFormat("{0}/{1}", this.current, this.xpToNext);
						this.label.text = this.sb.ToString();
					}
					yield return null;
					time += Time.deltaTime;
				}
				this.sb.Length = 0;
				// Below the threshold the slide ends here: values snap to the exact target, and
				// sliding is cleared so the next MoveSlider can start a new slide.
				if (xp < this.xpToNext)
				{
					if (this.label)
					{
						this.sb.AppendFormat("{0}/{1}", Messenger.Request<int, string>("GetInt", this.saveKey), this.xpToNext);
						this.label.text = this.sb.ToString();
					}
					this.slider.value = targetPct;
					this.current = targetXp;
					this.sliding = false;
					break;
				}
			}
			// At a requested level of 50 or more, the bar stops without subtracting XP or
			// levelling up.
			if (Messenger.Request<int>("Get_Level") >= 50)
			{
				if (this.label)
				{
					this.sb.AppendFormat("{0}/{1}", Messenger.Request<int, string>("GetInt", this.saveKey), this.xpToNext);
					this.label.text = this.sb.ToString();
				}
				yield break;
			}
			// The remaining XP is carried into the next level and saved. The loop then refills
			// from 0 against whatever xpToNext holds by then, unless overflow mode stops it.
			xp -= this.xpToNext;
			this.current = 0;
			MonoSingleton<SaveManager>.Instance.Set<int>(this.saveKey, xp);
			Messenger.Broadcast<int>(string.Format("Mod_{0}", this.levelKey), 1);
			this.OnLevelUp();
			if (!string.IsNullOrEmpty(this.overflowKey))
			{
				MonoSingleton<SaveManager>.Instance.Set<int>(this.overflowKey, 1);
				this.overflowing = true;
			}
			Messenger.Broadcast("SaveData");
			if (this.overflowing)
			{
				break;
			}
		}
		yield break;
	}

	protected virtual void OnLevelUp()
	{
	}

	protected void MoveSlider(int xp)
	{
		// Re-read on every call so the saved overflow state overrides the in-memory flag.
		this.overflowing = (!string.IsNullOrEmpty(this.overflowKey) && MonoSingleton<SaveManager>.Instance.Get<int>(this.overflowKey) != 0);
		this.latestXp = xp;
		// While a slide runs, the new value is only stored in latestXp; Slide reads it once, after
		// its first end-of-frame wait.
		if (!this.sliding)
		{
			base.gameObject.SetActive(true);
			if (base.gameObject.activeInHierarchy)
			{
				this.sliding = true;
				base.StartCoroutine(this.Slide());
			}
		}
		Messenger.Broadcast("SaveData");
	}

	protected void NextLevel(int level)
	{
		this.xpToNext = this.AmountToNextLevel(level);
	}

	protected abstract int AmountToNextLevel(int level);

	public int GetNextLevel()
	{
		return this.AmountToNextLevel(MonoSingleton<SaveManager>.Instance.Get<int>(this.levelKey));
	}

	public BarFill GetBarFill()
	{
		return this;
	}

	public float sliderSpeed = 1f;

	public UILabel label;

	public string saveKey;

	public string levelKey;

	public bool showProgressLabel = true;

	public string overflowKey;

	public float slideDelay;

	protected UISlider slider;

	protected int current;

	protected int xpToNext;

	protected bool sliding;

	private int latestXp;

	protected bool overflowing;

	private StringBuilder sb = new StringBuilder();
}
