/*
 * Gives each entry a save key made of savePrefix followed by its key, so "Buy_" and "lamp" give
 * "Buy_lamp". One builder is reused by clearing its Length before each entry.
 */
using System.Text;

public class SaveableAsset<T> : UnlockableAsset<T> where T : SaveableData, new()
{
	public PropertyAsset saveData;

	public string savePrefix = "Buy_";

	public override T DefaultEntry()
	{
		return new T();
	}

	protected override void Init()
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (T value in DatabaseAsset<T>.instance.Values)
		{
			stringBuilder.Length = 0;
			stringBuilder.Append(savePrefix).Append(value.key);
			value.saveKey = stringBuilder.ToString();
		}
	}
}
