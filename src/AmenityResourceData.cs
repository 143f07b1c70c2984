/*
 * A serializable consumable amenity resource. Its basic fields come from the main server CSV. Its
 * bundles and upgradeInfo lists are filled from the two optional CSV TextAssets by
 * AmenityResourceAsset.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AmenityResourceData : ConsumableData
{
    [System.Serializable]
    public class Bundle
    {
        public string title;
        public string locTitle;
        public int quantity;
        public int cost;
        public int seconds;
        public int unlockLevel;

        /// <summary>
        /// Returns the string built during parsing as quantity plus localized resource title. It is
        /// not localized again here.
        /// </summary>
        public string LocalizedTitle { get { return locTitle; } }
    }

    [System.Serializable]
    public class Upgrade
    {
        public int playerLvReq;
        public int cost;
        public int seconds;
    }

    /// <summary>
    /// When these are left unassigned, parsing skips the matching list.
    /// </summary>
    public TextAsset bundleCSV;
    public TextAsset upgradeCSV;

    public string title;
    public string icon;
    public List<Bundle> bundles;
    public string upgradeLevelKey;
    public List<Upgrade> upgradeInfo;
    public string buildingName;
    public int happiness;
    public int xp;
    public string popupTitle;

    public override string Title { get { return title; } }

    public override string Thumbnail { get { return icon; } }
}
