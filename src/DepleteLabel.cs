using UnityEngine;

//Depleting numbered UI element
//I.e. Purchased furniture / total furniture
//Instead of instatiating multiple labels, just grab a reference to the Label and give it to this script
//labels will automatically update when the appropriate data keys are changed
[RequireComponent(typeof(UILabel))]
public class DepleteLabel : MonoBehaviour
{
	UILabel label;
	public string currentKey;
	public string maxKey;
	string format;	//label text

	int current;	//current numerator
	int max;		//current denominator


	void Start()
	{
		label = GetComponent<UILabel>();
		format = label.text;
		current = MonoSingleton<SaveManager>.Instance.Get<int>(currentKey);
		max		= MonoSingleton<SaveManager>.Instance.Get<int>(maxKey);

		SetLabel();

		// Listens on "Set_" plus each key, so the label follows saved value changes.
		Messenger.AddListener<int>(string.Concat("Set_", currentKey), OnCurrent);
		Messenger.AddListener<int>(string.Concat("Set_", maxKey),   OnMax);
	}

	private void OnCurrent(int value)
	{
		current = value;
		SetLabel();
	}

	private void OnMax(int value)
	{
		max = value;
		SetLabel();
	}

	private void SetLabel()
	{
		SetLabel(current, max);
	}

	public void SetLabel(int _current, int _max)
	{
		// A format without placeholders shows unchanged, and one with a placeholder above {1}
		// throws.
		label.text = string.Format(format,_current,_max);
	}
}
