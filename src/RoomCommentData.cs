/*
 * A room comment entry holds a list of text keys; GetRandom picks one and localizes it.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RoomCommentData : BaseData
{
	public List<string> comments = new List<string>();

	public string GetRandom()
	{
		return Utils.Localize(Utils.GetRandom(comments));
	}
}
