/*
 * A BitmaskAsset database of GoalData. ParseServer updates goals by key from CSV rows and adds
 * unknown keys with indices after the last entry in values. Columns 1–11 hold text, numbers, enum
 * names and parameters, 12–15 hold unlock keys, and 16 holds the achievement flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoalsAsset : BitmaskAsset<GoalData>
{
    public override GoalData DefaultEntry()
    {
        return new GoalData();
    }

    public override bool ParseServer(params string[] serverData)
    {
        List<List<string>> list = CSVParser.Parse(serverData[0]);
        // New goals go only into the dictionary, not into values, so each one continues counting
        // from here; for example, if the last index is 20, two new goals get 21 and 22.
        int lastIndex = values.Last().index;
        // Parsing stops at the first empty row.
        for (int i = 1; i < list.Count && list[i].Count > 0; i++)
        {
            List<string> ls = list[i];
            string entry = ls[0];
            GoalData goal = Get(entry);
            bool newEntry = false;
            if (goal == null)
            { //New Entry added
                goal = new GoalData();
                newEntry = true;
                goal.index = ++lastIndex;
                goal.key = entry;
                Set(entry, goal);
            }
            goal.title = ls[1];
            goal.description = ls[2];
            goal.target = int.Parse(ls[3]);
            goal.xp = int.Parse(ls[4]);
            // Enum.Parse throws on a name that isn't a member of the enum, which aborts the whole
            // parse.
            goal.rewardType = (GoalReward)Enum.Parse(typeof(GoalReward), ls[5]);
            goal.rewardAmount = int.Parse(ls[6]);
            goal.message = ls[7];
            goal.paramType = (ParameterType)Enum.Parse(typeof(ParameterType), ls[8]);
            goal.conditionType = (ConditionType)Enum.Parse(typeof(ConditionType), ls[9]);
            goal.sParameter = ls[10];
            // The text parameter is also converted for INT and FLOAT goals. Invariant culture
            // makes "1.5" parse the same under any system locale.
            if (!string.IsNullOrEmpty(goal.sParameter))
            {
                if (goal.paramType == ParameterType.INT)
                {
                    goal.iParameter = int.Parse(goal.sParameter);
                }
                else if (goal.paramType == ParameterType.FLOAT)
                {
                    goal.fParameter = float.Parse(goal.sParameter, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            goal.sParameter2 = ls[11];    
            goal.unlocks = new List<GoalToUnlock>();
            // Reads at most four unlock keys and stops at the first empty cell; only the key is
            // filled, and index stays 0.
            for (int oi = 12; oi < 16; oi++)
            {
                if (string.IsNullOrEmpty(ls[oi]))
                {
                    break;
                }
                goal.unlocks.Add(new GoalToUnlock() { key = ls[oi] });
            }
            string achievement = ls[16];
            // "N" means no achievement and "Y" means a plain achievement. Any other value must be
            // a number, which sets both scrollweight and levelstart; for example, "7" sets both to
            // 7.
            goal.flagAchievement = achievement != "N";
            // Completion is reset only for newly added goals.
            if (newEntry)
            {
                // Goals already in the database keep their completed flag through a re-parse.
                goal.completed = false;
            }
            if (goal.flagAchievement && achievement != "Y")
            {
                goal.scrollweight = int.Parse(achievement);
                goal.levelstart = goal.scrollweight;
            }
        }
        return true;
    }
}
