/*
 * Each frame, copies an assigned timer's remaining-time text into the label and its elapsed
 * fraction into an optional progress bar.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class TimeLabel : MonoBehaviour 
{
	UILabel label;
	public string setMessage;
	public UISlider progressBar;
	RealTimer timer;

	void Awake()
	{
		label = GetComponent<UILabel>();
		if(!string.IsNullOrEmpty(setMessage))
			Messenger.AddListener<RealTimer>(setMessage, SetTimer);
	}

	public void SetTimer(RealTimer _timer)
	{
		timer = _timer;
		// The bar is shown only while the timer is enabled.
		if(progressBar)
			progressBar.gameObject.SetActive(timer.enabled);
	}
	
	void Update()
	{
		if(timer != null)
		{		
			label.text = timer.TimeRemainingString;
			if(progressBar)
				progressBar.value = timer.PercentElapsed;
		}
	}
}
