/*
 * Shows a count badge computed from saved strings, recomputed on start and on each configured
 * refresh message.
 */
using UnityEngine;

public class StockIndicator : MonoBehaviour 
{
	public GameObject root;
	public UILabel label;
	public string[] saveKeys;
	public string[] refreshMessages;

	public void Awake()
	{
		foreach(var m in refreshMessages)
			Messenger.AddListener(m, Refresh);
	}

	protected virtual void Start()
	{
		Refresh();
	}

	/// <summary>
	/// Each character is read as bit flags, so a char of value 5 (binary 101) adds 2; a total of
	/// zero hides the root.
	/// </summary>
	public virtual void Refresh()
	{
		int count = 0;
		foreach(var key in saveKeys)
		{
			string val = Messenger.Request<string, string>("GetString", key);
			foreach(char c in val)
				count += Utils.CountBitsSet(c);
		}
		count += AuxiliaryStock();

		if(count > 0)
		{
			label.text = count.ToString();
			root.SetActive(true);
		}
		else
			root.SetActive(false);
	}

	protected virtual int AuxiliaryStock(){ return 0; }
}
