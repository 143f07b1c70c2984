/*
 * Holds Plinko board definitions and rebuilds them from CSV text. ParseServer reads the rows in
 * blocks: a key row, a rarity row, then reward rows up to a row whose first cell is "Layouts". The
 * remaining cells of that row become layout names. A reward of "none" is stored as null, so every
 * reward keeps its position in the list.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Plinko
{	
	[Obfuscation(Exclude=true)]
	public class Reward
	{
		public string type;
		public string parameter;
		public int scoreTier;
		
		public int ToInt
		{
			get
			{
				// Throws if parameter is not an integer string.
				return int.Parse(parameter);
			}
		}
	}

	[Obfuscation(Exclude=true)]
	[System.Serializable]
	public class BoardLayout
	{
		public GameObject prefab;
	}
	
	[Obfuscation(Exclude=true)]
	[System.Serializable]
	public class BoardData
	{
		public string key;
		public string rarity;
		public List<Reward> rewards;
		public List<string> boardLayouts;
		public List<BoardLayout> layouts;
	}
	
	[Obfuscation(Exclude=true, ExcludeApplication=true)]
	public class BoardAsset : ScriptableObject
	{	
		public TextAsset csv;
		public List<BoardData> boards;
		
		public BoardData Get(string key)
		{
			// Returns null when no board has the key; if several boards share it, the first one is
			// returned.
			return boards.Find(b => b.key == key);
		}
		
		public void ParseServer(string serverData)
		{
			List<List<string>> rows = CSVParser.Parse(serverData);
			var i = rows.GetEnumerator();
			
			boards = new List<BoardData>();
			while(i.MoveNext())
			{
				var b = new BoardData();
				
				// Key and rarity come from column 1 of their rows; column 0 is not read.
				b.key = i.Current[1];
				i.MoveNext();
				b.rarity = i.Current[1];
				
				b.rewards = new List<Reward>();
				while(i.MoveNext())
				{
					if(i.Current[0].Equals("Layouts"))
						break;
						
					var r = new Reward();
					if(i.Current[1].Equals("none"))
					{
						b.rewards.Add(null);
					}
					else
					{
						r.type = i.Current[1];
						r.parameter = i.Current[2];
						// A non-numeric score tier makes int.Parse throw, which ends the whole
						// parse.
						r.scoreTier = int.Parse(i.Current[3]);
					
						b.rewards.Add(r);
					}	
				}
				
				b.boardLayouts = new List<string>();
				// After the reward loop, Current is the Layouts row; e.g. "Layouts,A,B" gives the
				// layouts [A, B].
				for(int j = 1; j < i.Current.Count; j++)
				{
					b.boardLayouts.Add(i.Current[j]);
				}
				
				boards.Add(b);
			}
		}
	}	
}
