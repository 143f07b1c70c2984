/*
 * A consumable database of FacadeData. ParseServer updates existing entries from the first CSV
 * text passed in, skipping row 0 as a header.
 */
using System.Collections.Generic;
using UnityEngine;

public class FacadeAsset : ConsumableAsset<FacadeData>
{
	public override FacadeData DefaultEntry()
	{
		return new FacadeData();
	}
    
	public override bool ParseServer(params string[] serverData)
	{
		List<List<string>> list = CSVParser.Parse(serverData[0]);
		for (int i = 1; i < list.Count; i++)
		{
			List<string> ls = list[i];
			string entry = ls[0];
			// Rows are not added here, so each row's key in column 0 must already exist; the
			// following columns fill quantity, currency, cost, pack size, unlock level, title,
			// description, rarity and tag in that order.
			FacadeData furn = Get(entry);
			furn.quantity = int.Parse(ls[1]);
			furn.currencyType = ls[2];
			furn.cost = int.Parse(ls[3]);
			furn.packSize = int.Parse(ls[4]);
			furn.levelUnlocked = int.Parse(ls[5]);
			furn.title = ls[6];
			furn.description = ls[7];
			furn.rarity = ls[8];
			furn.tag = ls[9];
		}
		return true;
	}
}
