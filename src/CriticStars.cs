using UnityEngine;

/// <summary>
/// Fills a bar with the share of critic stars earned.
/// </summary>
public class CriticStars : MonoBehaviour
{
	public UISlider starsBar;
	/// <summary>
	/// Nothing shown here assigns maxStars; while it is 0 the bar stays empty.
	/// </summary>
	private static int maxStars;
	
	private void Start()
	{
		Messenger.AddListener("OpenCriticTask", OnOpen);
		Messenger.AddListener("OpenCriticStars", OnOpen);
		Messenger.AddListener<int>("Set_CriticStars", RefreshStars);
	}

	private void OnOpen()
	{
		RefreshStars(Messenger.Request<int>("Get_CriticStars"));
	}

	private void RefreshStars(int currentStars)
	{
		starsBar.value = maxStars > 0 ? (float)currentStars / maxStars : 0f;
	}
}
