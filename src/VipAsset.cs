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

	/// <summary>
	/// Row 0 is the header; the check-in type must match a VipCheckInType name exactly, or
	/// Enum.Parse throws.
	/// </summary>
	public override bool ParseServer(params string[] serverData)
	{
		List<List<string>> list = CSVParser.Parse(serverData[0]);
		for (int i = 1; i < list.Count; i++)
		{
			List<string> list2 = list[i];
			string key = list2[0];
			VipData vipData = DatabaseAsset<VipData>.Get(key);
			vipData.levelUnlocked = int.Parse(list2[1]);
			vipData.softTipLow = int.Parse(list2[2]);
			vipData.softTipHigh = int.Parse(list2[3]);
			vipData.hardTipLow = int.Parse(list2[4]);
			vipData.hardTipHigh = int.Parse(list2[5]);
			vipData.checkinType = (VipCheckInType)Enum.Parse(typeof(VipCheckInType), list2[6]);
			vipData.waitTime = float.Parse(list2[7], CultureInfo.InvariantCulture);
			vipData.hardChance = float.Parse(list2[8], CultureInfo.InvariantCulture);
			vipData.bonusStays = int.Parse(list2[9]);
			vipData.faveMeal = list2[10];
			vipData.luggageComment = list2[11];
			vipData.luggageThanks = list2[12];
			vipData.tokens = int.Parse(list2[13]);
			vipData.minTokenLevel = int.Parse(list2[14]);
		}
		return true;
	}
}
