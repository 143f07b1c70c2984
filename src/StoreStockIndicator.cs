/*
 * Shows a badge counting the entries in the comma-separated unlocked-furniture string, and hides
 * it when there are none.
 */
using UnityEngine;

public class StoreStockIndicator : StockIndicator
{
    public override void Refresh()
    {
        string saveString = Messenger.Request<string>("Get_UnlockedFurniture");
        string[] split = saveString.Split(',');
        // One more than the comma count, but only if the first entry is non-empty: "" gives 0, "a"
        // gives 1, "a,b" gives 2.
        int count = split.Length - 1;

        if (!string.IsNullOrEmpty(split[0]))
            count++;

        if (count > 0)
        {
            label.text = count.ToString();
            root.SetActive(true);
        }
        else
            root.SetActive(false);
    }
}
