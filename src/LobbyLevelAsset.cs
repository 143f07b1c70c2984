using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This object contains the LobbyLevelData that make up each level
/// This asset can be generated from a google sheet that looks like this:
/// </summary>
/// <example>
/// Key		Required Level	Cost	Seconds	Queue Size	VIP Queue Size	XP Award	Goal 0		Goal 1		Goal 2		Goal 3		...	Goal 7
/// 1_0		1					0		2		2			3				7			posessions	popcorn		friend		opposite_sex
/// 1_1		2					15		15		4			6				20			posessions	popcorn		friend		opposite_sex
/// 1_2		4					30		15		6			9				40			nights		monsters	bookings	books
/// </example>
public class LobbyLevelAsset : ScriptableObject
{
	/// <summary>
	/// The unparsed database csv
	/// </summary>
	public TextAsset csv;

	/// <summary>
	/// List of LobbyLevelData which is the parsed database
	/// </summary>
	public List<LobbyLevelData> levels;

	/// <summary>
	/// Parses server data. The data format is defined in comments for the class
	/// </summary>
	/// <param name="serverData">Server data.</param>
	public void ParseServer (string serverData)
	{
		// Columns are read by position, so the sheet's column order is fixed: key, required level,
		// cost, seconds, queue sizes, XP, then goals.
		List<List<string>> lines = CSVParser.Parse(serverData);

		// Replaced rather than appended, so each parse rebuilds the level list from scratch and
		// list index follows row order.
		levels = new List<LobbyLevelData>();

		// start at 1 to skip for csv header
		for (int i = 1; i < lines.Count; ++i)
		{
			List<string> bits = lines[i];
			string key = bits[0]; // 0 - row id

			LobbyLevelData data = new LobbyLevelData();

			data.requiredPlayerLevel = int.Parse(bits[1]);
			data.cost = int.Parse(bits[2]);
			data.seconds = int.Parse(bits[3]);
			data.queueSize = int.Parse(bits[4]);
			data.vipQueueSize = int.Parse(bits[5]);
			data.xpAward = int.Parse(bits[6]);
			data.goals = new List<string>();
			// Goals run from column 7 to the first blank cell; a gap ends the list, so later goals
			// after a blank are dropped.
			for (int j = 7; j < bits.Count; ++j)
			{
				if (string.IsNullOrEmpty(bits[j])) break;
				data.goals.Add(bits[j]);
			}

			// The row key is read but not stored; levels are identified only by their position in
			// the list.
			levels.Add(data);
		}
	}
}
