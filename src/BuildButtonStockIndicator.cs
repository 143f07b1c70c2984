/*
 * Shows a count badge driven by "BuildMenuNewCount" messages, hiding it when the count is zero or
 * less.
 */
using UnityEngine;

public class BuildButtonStockIndicator : MonoBehaviour
{
	public BuildButtonStockIndicator()
	{
	}

	private void Start()
	{
		Messenger.AddListener<int>("BuildMenuNewCount", new Callback<int>(this.Refresh));
	}

	private void Refresh(int c)
	{
		this.count.gameObject.SetActive(c > 0);
		this.count.text = c.ToString();
	}

	public UILabel count;
}
