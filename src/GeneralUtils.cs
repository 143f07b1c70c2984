using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class GeneralUtils
{
	/// <summary>
	/// Scales a reward with the player's level. The rewardScaling table (Game's
	/// "GetRewardScalingProperty") gives, per reward key, the growth per level above 1:
	/// reward = baseValue * (1 + growth * (level - 1)), rounded. A key without a growth value keeps
	/// the base value.
	/// </summary>
	public static int CalculateReward(string key, int baseValue)
	{
		float growth;
		string scaling = Messenger.Request<string, string>("GetRewardScalingProperty", key);
		if (string.IsNullOrEmpty(scaling) || !float.TryParse(scaling, NumberStyles.Float, CultureInfo.InvariantCulture, out growth))
		{
			return baseValue;
		}

		int level = Mathf.Max(1, Messenger.Request<int>("Get_Level"));
		return Mathf.RoundToInt(baseValue * (1f + growth * (level - 1)));
	}

	/// <summary>
	/// A reward whose base value is the general table's int entry of the same key.
	/// </summary>
	public static int CalculateReward(string key)
	{
		return CalculateReward(key, Messenger.Request<int, string>("GetIntProperty", key));
	}

	public static string Reverse(string text)
	{
		char[] chars = text.ToCharArray();
		Array.Reverse(chars);
		return new string(chars);
	}

	/// <summary>
	/// Lower-case hex of the SHA-1 of the text's UTF-8 bytes, as the server writes its checksums.
	/// </summary>
	public static string SHA1Hash(string text)
	{
		byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(text));
		StringBuilder sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}
}
