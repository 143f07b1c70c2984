/*
 * Fills existing AmenityResourceData entries from a server CSV, one row per key. A row may also
 * name per-resource bundle and upgrade CSVs, which are parsed into that entry's lists. The
 * loader's type decides where those CSVs come from. On a server load, the text is fetched by the
 * TextAsset's name through GameInitialization.GetData. Otherwise the TextAsset's own embedded text
 * is used.
 */
using UnityEngine;
using System.Collections.Generic;

public class AmenityResourceAsset : ConsumableAsset<AmenityResourceData>
{
    public override AmenityResourceData DefaultEntry()
    {
        return new AmenityResourceData();
    }

    public override bool ParseServer(params string[] serverData)
    {
        List<List<string>> lines = CSVParser.Parse(serverData[0]);
        bool isServer = GameInitialization.Instance.loadType == GameInitialization.LoadType.Server;

        // Starts at 1 because row 0 of every CSV here is treated as the header.
        for (int i = 1; i < lines.Count; ++i)
        {
            List<string> values = lines[i];

            string key = values[0];
            AmenityResourceData data = Get(key);

            data.quantity = int.Parse(values[1]);
            data.currencyType = values[2];
            data.cost = int.Parse(values[3]);
            data.packSize = int.Parse(values[4]);
            data.levelUnlocked = int.Parse(values[5]);
            data.title = values[6];
            data.happiness = int.Parse(values[7]);
            data.xp = int.Parse(values[8]);

            // A Unity object tests false when it is unassigned or destroyed, so entries without a
            // bundle CSV keep their current bundles.
            if (data.bundleCSV)
            {
                // On server loads, the asset name is used as the lookup key, and the server copy
                // replaces the text embedded in the TextAsset.
                if (isServer)
                    ParseResource(GameInitialization.GetData(data.bundleCSV.name), data);
                else
                    ParseResource(data.bundleCSV.text, data);
            }

            if (data.upgradeCSV)
            {
                if (isServer)
                    ParseUpgrade(GameInitialization.GetData(data.upgradeCSV.name), data);
                else
                    ParseUpgrade(data.upgradeCSV.text, data);
            }
        }

        return true;
    }

    public void ParseResource(string serverData, AmenityResourceData data)
    {
        List<List<string>> lines = CSVParser.Parse(serverData);
        // A new list is created on each call, so reparsing replaces earlier bundles rather than
        // adding to them.
        data.bundles = new List<AmenityResourceData.Bundle>();

        // The localization is done once per resource and reused for every bundle title.
        string locTitle = data.title.Localize();

        for (int i = 1; i < lines.Count; ++i)
        {
            List<string> values = lines[i];

            AmenityResourceData.Bundle bundle = new AmenityResourceData.Bundle();
            // Column 0 of a bundle row is not read. Fields start at column 1.
            bundle.title = values[1];

            bundle.quantity = int.Parse(values[2]);
            bundle.cost = int.Parse(values[3]);
            bundle.seconds = int.Parse(values[4]);
            // For example, quantity 5 with a localized title "Wood" gives "5 Wood".
            bundle.locTitle = string.Format("{0} {1}", bundle.quantity, locTitle);
            // The unlock level is the row position, so the first data row gets 1, the second gets
            // 2, and so on.
            bundle.unlockLevel = i;
            data.bundles.Add(bundle);
        }
    }

    public void ParseUpgrade(string serverData, AmenityResourceData data)
    {
        List<List<string>> lines = CSVParser.Parse(serverData);
        // Like the bundles, the upgrade list is rebuilt from scratch on each call.
        data.upgradeInfo = new List<AmenityResourceData.Upgrade>();

        for (int i = 1; i < lines.Count; ++i)
        {
            List<string> values = lines[i];

            AmenityResourceData.Upgrade upgrade = new AmenityResourceData.Upgrade();
            upgrade.playerLvReq = int.Parse(values[1]);
            upgrade.cost = int.Parse(values[2]);
            upgrade.seconds = int.Parse(values[3]);
            data.upgradeInfo.Add(upgrade);
        }
    }
}
