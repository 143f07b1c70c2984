/*
 * Fills existing ClueData entries from a server CSV. Each row holds text for each lead tool's
 * found and fail result, plus travel cost and time, and map zoom. An optional investigate goal is
 * read when the row has a thirteenth column.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClueAsset : BitmaskAsset<ClueData>
{
    public LocationAsset countries;

    public override ClueData DefaultEntry()
    {
        return new ClueData();
    }

    public override bool ParseServer(params string[] serverData)
    {
        List<List<string>> lines = CSVParser.Parse(serverData[0]);

        for (int i = 1; i < lines.Count; ++i)
        {
            List<string> values = lines[i];

            string key = values[0];
            ClueData data = Get(key);
            data.title = values[1];
            data.description = values[2];
            data.magnifyFound = values[3];
            data.magnifyFail = values[4];
            data.clueometerFound = values[5];
            data.clueometerFail = values[6];
            data.robotFound = values[7];
            data.robotFail = values[8];
            data.travelCost = int.Parse(values[9]);
            data.travelTime = int.Parse(values[10]);
            // Parsed with the invariant culture, so a comma-decimal locale reads "1.5"
            // the same way.
            data.mapZoom = float.Parse(values[11], System.Globalization.CultureInfo.InvariantCulture);
            // Rows with only 12 columns leave investigateGoal at its current value.
            if (values.Count > 12)
                data.investigateGoal = values[12];
        }

        return true;
    }
}
