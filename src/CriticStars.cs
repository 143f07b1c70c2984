using UnityEngine;

/// <summary>
/// Fills a bar with the share of critic stars earned.
/// </summary>
public class CriticStars : MonoBehaviour
{
	public UISlider starsBar;
	/// <summary>
	/// Nothing shown here assigns maxStars, and integer division by 0 as a float gives infinity.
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
		starsBar.value = (float)currentStars / maxStars;
	}
}
