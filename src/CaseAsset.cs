/*
 * Fills existing CaseData entries from a server CSV. Each row supplies title, save key, monster
 * key, unlock level and cost. Row 0 is skipped as the header.
 */
using UnityEngine;
using System.Collections.Generic;

public class CaseAsset : BitmaskAsset<CaseData>
{
    public ClueAsset clueAsset;

    public override CaseData DefaultEntry()
    {
        return new CaseData();
    }

    public override bool ParseServer(params string[] serverData)
    {
        List<List<string>> lines = CSVParser.Parse(serverData[0]);

        for (int i = 1; i < lines.Count; ++i)
        {
            List<string> values = lines[i];

            string key = values[0];
            CaseData data = Get(key);

            data.title = values[1];
            data.saveKey = values[2];
            data.monsterKey = values[3];

            data.unlockLevel = int.Parse(values[4]);
            data.cost = int.Parse(values[5]);
        }

        return true;
    }
}
