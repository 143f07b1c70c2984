/// <summary>
/// Slides a UI element in or out in response to Messenger events: open messages play the tween in
/// reverse, and close messages wait until the base UI layer is showing before playing it forward.
/// </summary>
public class AppearOnBaseUI : UnityEngine.MonoBehaviour
{
	public AppearOnBaseUI()
	{
	}

	private void Start()
	{
		this.Listen();
	}

	private void Listen()
	{
		foreach (string message in this.openMessages)
		{
			Messenger.AddListener(message, new Callback(this.Open));
		}
		foreach (string message2 in this.closeMessages)
		{
			Messenger.AddListener(message2, new Callback(this.Close));
		}
	}

	private void OnLevelWasLoaded(int level)
	{
		if (this.relistenOnLevelLoad)
		{
			this.Listen();
		}
	}

	private void Open()
	{
		this.tween.PlayReverse();
	}

	private void Close()
	{
		// Coroutines cannot start on an inactive GameObject, so a hidden element skips the close.
		if (base.gameObject.activeSelf)
		{
			base.StartCoroutine(this.WaitUntilOnBaseUI());
		}
	}

	private System.Collections.IEnumerator WaitUntilOnBaseUI()
	{
		while (!UIElement.OnBaseUILayer)
		{
			yield return null;
		}
		this.tween.PlayForward();
		yield break;
	}

	public TweenPosition tween;

	public string[] openMessages;

	public string[] closeMessages;

	public bool relistenOnLevelLoad;
}
