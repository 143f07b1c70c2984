/*
 * A gift box database whose entries, taken in index order, cover consecutive ranges of critic
 * stars. ParseServer updates or appends entries from CSV rows, and GetCurrent returns the box
 * whose range contains the player's star count.
 */
using System.Collections.Generic;
using UnityEngine;

public class GiftBoxAsset : DatabaseAsset<GiftBoxData>
{
    public override GiftBoxData DefaultEntry()
    {
        return new GiftBoxData();
    }
    public override bool ParseServer(params string[] serverData)
    {
        List<List<string>> list = CSVParser.Parse(serverData[0]);
        // Parsing stops at the first empty row.
        for (int i = 1; i < list.Count && list[i].Count > 0; i++)
        {
            List<string> ls = list[i];
            string entry = ls[0];
            GiftBoxData point = GiftBoxAsset.Get(entry);
            if (point == null)
            { //New Entry added
                point = DefaultEntry();
                // A new entry's index is its row number minus the header, and it is appended to
                // values so that index lookups through GetLocal(int) can reach it.
                point.index = i - 1;
                point.key = entry;
                Set(entry, point);
                values.Add(point);
            }
            point.title = ls[1];
            point.desc = ls[2];
            point.starPieces = int.Parse(ls[3]);
            point.droptableName = ls[4];
            point.thumbnail = ls[5];
            point.skin = ls[6];
            point.rarity = ls[7];
            point.instantReward = ls[8] == "y";
            point.baseXP = int.Parse(ls[9]);
        }
        return true;
    }
    public static GiftBoxData Last
    {
        get
        {
            return Instance.values[Instance.values.Count - 1];
        }
    }
    public static GiftBoxData GetCurrent()
    {
        int starCount = Messenger.Request<int>("Get_CriticStars");
        // A count at or past the last box's upper bound stays on the last box.
        if (starCount >= Last.MaxStarPieces)
        {
            return Last;
        }
        // For example, starPieces of 5 and 10 give ranges [0,5) and [5,15); 7 stars returns the
        // second box. Null is returned only when no range matches.
        foreach (var giftBox in All)
        {
            if (starCount >= giftBox.BaseStarPieces && starCount < giftBox.MaxStarPieces)
            {
                return giftBox;
            }
        }
        return null;
    }
}
