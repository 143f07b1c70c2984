/*
 * VIP guest entries, whose tip ranges, check-in type and token values are filled from server CSV
 * rows by VipAsset. The requirements, menu and stories fields are not touched by the parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

[Serializable]
public class VipData : BaseData
{
	public int levelUnlocked;

	public int softTipLow;

	public int softTipHigh;

	public int hardTipLow;

	public int hardTipHigh;

	public float hardChance;

	public VipCheckInType checkinType;

	public float waitTime;

	public int bonusStays;

	public string menu;

	public string faveMeal;

	public string luggageComment;

	public string luggageThanks;

	public List<RequirementsData> requirements;

	public VipStory stories;

	public int tokens;

	public int minTokenLevel;
}
public class VipAsset : DatabaseAsset<VipData>
{
	public override VipData DefaultEntry()
	{
		return new VipData();
	}

	public override bool ParseServer(params string[] serverData)
	{
		List<List<string>> rows = CSVParser.Parse(serverData[0]);
		for (int i = 1; i < rows.Count; i++)
		{
			List<string> row = rows[i];
			string key = row[0];
			VipData vipData = DatabaseAsset<VipData>.Get(key);
			vipData.levelUnlocked = int.Parse(row[1]);
			vipData.softTipLow = int.Parse(row[2]);
			vipData.softTipHigh = int.Parse(row[3]);
			vipData.hardTipLow = int.Parse(row[4]);
			vipData.hardTipHigh = int.Parse(row[5]);
			// The check-in type is matched by enum member name, and Enum.Parse throws on an
			// unknown name.
			vipData.checkinType = (VipCheckInType)Enum.Parse(typeof(VipCheckInType), row[6]);
			// The invariant culture makes "1.5" parse the same under any locale; the int columns
			// use the current culture.
			vipData.waitTime = float.Parse(row[7], CultureInfo.InvariantCulture);
			vipData.hardChance = float.Parse(row[8], CultureInfo.InvariantCulture);
			vipData.bonusStays = int.Parse(row[9]);
			vipData.faveMeal = row[10];
			vipData.luggageComment = row[11];
			vipData.luggageThanks = row[12];
			vipData.tokens = int.Parse(row[13]);
			vipData.minTokenLevel = int.Parse(row[14]);
		}
		return true;
	}
}
