/*
 * Keeps the notebook of leads found on a trip in one saved string under Leads: case index,
 * location key, then the found leads joined by "|". Each lead is a one-digit tool index followed
 * by a one-character clue index. Load fills the leadGrid children in order from that string and
 * hides the rest. OnFoundLead, reached through the FoundLead message, records a new lead, shows it
 * in the first hidden child and saves.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class Leads : MonoBehaviour {


    public UILabel countryLabel;
    public UISprite flagSprite;

    public Transform leadGrid;

    string caseIndex;
    string locationId;
    /// <summary>
    /// Guards against duplicates; each key is the tool digit followed by the clue character.
    /// </summary>
    HashSet<string> foundLeads = new HashSet<string>();

    void Start() {
        Messenger.AddListener<int, string> ("FoundLead", OnFoundLead);

        Load();
    }

    void OnDestroy() {
        Messenger.RemoveListener<int, string> ("FoundLead", OnFoundLead);
    }

    void Load() {
        string leads = MonoSingleton<SaveManager>.Instance.Get<string>("Leads");

        var it = leadGrid.GetEnumerator();

        if (!string.IsNullOrEmpty (leads)) {
            string[] leadData = leads.Split(',');
            caseIndex = leadData[0];
            locationId = leadData[1];
            // The location key supplies the country title and flag sprite.
            LocationData dat = DatabaseAsset<LocationData>.Get(leadData[1]);
            countryLabel.text = Utils.Localize(dat.title);
            flagSprite.spriteName = dat.flag;
            flagSprite.MakePixelPerfect();

            if (leadData[2].Length > 0) {
                string[] foundLeadsData = leadData[2].Split('|');

                foreach (string lead in foundLeadsData) {
                    foundLeads.Add (lead);

                    // "21" means tool 2 (scanner sprite, Robot key) and clue "1"; the tool digit
                    // must be 0 to 2 to index the arrays in AddToNotebook.
                    int toolIndex = int.Parse(lead.Substring(0, 1));
                    string clueIndex = lead.Substring(1,1);

                    // Each saved lead takes the next child in order.
                    it.MoveNext();
                    AddToNotebook((Transform) it.Current, toolIndex, clueIndex);
                }
            }
        }

        // The children left over are hidden; these hidden slots are what OnFoundLead fills.
        while (it.MoveNext()) {
            ((Transform) it.Current).gameObject.SetActive(false);
        }
    }

    void OnFoundLead(int toolIndex, string clueIndex) {
        // Concatenates the int and the string, so 1 and "3" give "13", the same form Load reads; a
        // known lead returns without saving.
        if (!foundLeads.Add (toolIndex + clueIndex)) {
            return;
        }

        var it = leadGrid.GetEnumerator();

        while (it.MoveNext()) {
            Transform child = (Transform) it.Current;
            if (!child.gameObject.activeSelf) {
                AddToNotebook (child, toolIndex, clueIndex);
                break;
            }
        }

        Save();
    }

    void AddToNotebook (Transform t, int toolIndex, string clueIndex) {
        string[] spriteName = {
            "Icon_magnify",
            "Icon_clueometer",
            "Icon_scanner"
        };

        string[] toolKey = {
            "Magnify",
            "Hidden",
            "Robot"
        };

        t.gameObject.SetActive(true);

        UISprite sprite = t.Find("Sprite").GetComponent<UISprite>();
        sprite.spriteName = spriteName[toolIndex];
        sprite.MakePixelPerfect();

        UILabel label = t.Find("Label").GetComponent<UILabel> ();

        StringBuilder ss = new StringBuilder();
        // caseIndex "2", tool 1 and clue "3" give the key Lead2Hidden3, which is then localized.
        ss.AppendFormat("Lead{0}{1}{2}", caseIndex, toolKey[toolIndex], clueIndex);
        string key = ss.ToString();

        label.text = Utils.Localize(key);
    }

    void Save() {
        StringBuilder str = new StringBuilder(128);

        // The case and location are written as Load read them, or "1,canada" when nothing was read.
        str.Append(caseIndex ?? "1").Append(",").Append(locationId ?? "canada").Append(",");
        foreach (string lead in foundLeads) {
            str.Append(lead).Append("|");
        }

        // Removes the trailing "|"; with no leads the string ends with the location and "," and Load sees an empty
        // field.
        if (foundLeads.Count > 0) {
            str.Length--;
        }

        MonoSingleton<SaveManager>.Instance.Set<string>("Leads", str.ToString());
        MonoSingleton<SaveManager>.Instance.Save();
    }
}
