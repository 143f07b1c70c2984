/*
 * A gift box entry. Its drop table is loaded from Resources by name each time it is read, and its
 * star range starts at the total starPieces of all entries with a lower index.
 */
using UnityEngine;


[System.Serializable]
public class GiftBoxData : BaseData
{
    public string title;
    public string desc;
    public string thumbnail;
    public string skin;
    public string droptableName;
    public string rarity;
    public int starPieces;
    public bool instantReward;
    public int baseXP;
    public DropTable DropTable {
        get {
            return Resources.Load<DropTable>(string.Format("DropTables/{0}", droptableName));
        }
    }
    public int BaseStarPieces
    {
        get
        {
            int val = 0;
            // Recomputed on every read by walking earlier entries by index; for example, index 2
            // with earlier counts 5 and 10 starts at 15.
            for (int i = 0; i < index; i++)
            {
                val += DatabaseAsset<GiftBoxData>.Get(i).starPieces;
            }
            return val;
        }
    }
    public int MaxStarPieces
    {
        get
        {
            return BaseStarPieces + starPieces;
        }
    }
}
