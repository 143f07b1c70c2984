/*
 * Manages per-case power cooldowns, keeping one timestamp per CaseData index as a comma-joined
 * saved string. Opening shows a button for each activated case, with its ready marker visible once
 * the cooldown has run out. Pressing a button asks for confirmation with UsePower as the callback,
 * or reports the seconds left. UsePower stamps the current time and saves.
 */
using UnityEngine;
using System.Linq;
using System.Text;

public class ConcertRoomSelectUI : MonoBehaviour
{
	private const string saveKey = "MythicalCooldowns";
	public UIGrid grid;
	public GameObject[] buttons;
	public GameObject concertButton;
	private string[] timestamps;
	private StringBuilder sb;

	void Awake(){
		Messenger.AddListener ("OpenConcertRoomSelect", OnOpen);
		sb = new StringBuilder();
		Load();
	}

	void Load(){
		// One slot per case; saved entries are copied by position, extra entries are dropped and
		// unsaved slots stay null.
		timestamps = new string[DatabaseAsset<CaseData>.Size];

		string save = Messenger.Request<string,string>("GetString", saveKey);
		if (!string.IsNullOrEmpty(save)){

			string[] split = save.Split(',');
			for (int i = 0; i < DatabaseAsset<CaseData>.Size && i < split.Length; i++){
				timestamps[i] = split[i];
			}
		}
	}

	void Save(){
		sb.Length = 0;
		for (int i = 0; i < timestamps.Length; i++){
			sb.AppendFormat("{0},", timestamps[i]);
		}
		// Drops the trailing comma; null or empty slots are written as empty fields and load back
		// as no timestamp.
		sb.Length--;

		Messenger.Broadcast("SetString", saveKey, sb.ToString());
        Messenger.Broadcast("SaveData");
	}

	void OnOpen()
	{
        var mythicalActivated = DatabaseAsset<CaseData>.Where(m => m.IsSet);

        // The concert button appears only when the "Dragon" case is among the set ones.
        concertButton.SetActive(mythicalActivated.Contains(DatabaseAsset<CaseData>.Get("Dragon")));

        for (int i = 0; i < buttons.Length; i++)
        {
            GameObject button = buttons[i];
            // Disable by default
            button.SetActive(false);

            foreach (CaseData mythical in mythicalActivated)
            {
                if (button.name == mythical.key)
                {
                    // Enable if not disabled and mythical activated
                    button.SetActive(true);
                    if (i < timestamps.Length)
                    {
                        int time = TimePassed(timestamps[mythical.index]);
                        int cooldown = Messenger.Request<int, string>("GetIntProperty", string.Format("Cooldown_{0}", button.name));
                        // Child 1 shows when the power was never used (time -1) or the cooldown
                        // has elapsed: a cooldown of 3600 with 1200 seconds passed keeps it
                        // hidden.
                        button.transform.GetChild(1).gameObject.SetActive(time < 0 || time >= cooldown);
                    }
                    break;
                }
            }
        }
		
		grid.repositionNow = true;

	}

	public void ActivatePower(GameObject button)
	{
		// Reload so the check sees the last saved timestamps.
		Load();

		string mythical = button.name;
		CaseData mythicalData = DatabaseAsset<CaseData>.Get(mythical);
		int index = mythicalData.index;
		string icon = DatabaseAsset<ThemeData>.Get(mythicalData.mythicalTheme).icon;

        int time = TimePassed(timestamps[index]);
        int cooldown = Messenger.Request<int, string>("GetIntProperty", string.Format("Cooldown_{0}", mythical));

        // With a cooldown of 3600 and 1200 seconds passed, 2400 seconds remain and the alert
        // branch is taken.
        int secondsLeft = cooldown - time;
		if (string.IsNullOrEmpty(timestamps[index]) || secondsLeft <= 0)
        {
            // buildTime makes the confirm window show the cooldown length in its time widget.
            ConfirmInfo info = new ConfirmInfo
            {
                title = ("ConfirmPower_" + mythical).Localize(),
                desc = ("ConfirmPowerDesc_" + mythical).Localize(),
                buildTime = cooldown,
				icon = icon,
				callback = delegate { UsePower(index, mythical); }
            };
            Messenger.Broadcast<ConfirmInfo>("ConfirmMythicalPower", info);
        }
        else 
        {
            MonsterData mythicalMonster = DatabaseAsset<MonsterData>.Get(DatabaseAsset<CaseData>.Get(mythical).monsterKey);

            Messenger.Broadcast("AlertPopupTime", string.Format("PowerCooldown".Localize(), mythicalMonster.name), string.Format("CooldownAlert{0}", button.name), icon, secondsLeft);
        }
	}

    private void UsePower(int index, string mythical)
    {
		if (mythical == "Dragon"){
			var buildableRooms = FindObjectsOfType<BuildableServiceRoom>();
			var buildings = buildableRooms.Where(r => r.IsBuildingResource());
			// Dragon's power needs at least one service room building a resource; without one no
			// timestamp is written and an alert is shown instead.
			if (!buildings.Any()){
				UIElement.PopLayer();
				Messenger.Broadcast("AlertPopup", "AlertCantSpencerPower".Localize(), "AlertCantSpencerPowerDesc".Localize(), DatabaseAsset<ThemeData>.Get(DatabaseAsset<CaseData>.Get(mythical).mythicalTheme).icon);
				return;
			}
		}

        try
        {
			// Any exception from the start broadcast is swallowed, so the cooldown is still
			// stamped and saved.
			Messenger.Broadcast(string.Format("Start{0}Power", mythical));
		}catch{

		}
        timestamps[index] = System.DateTimeOffset.Now.ToString();
		Save();
		UIElement.PopToBase();
		Messenger.Broadcast("DeselectCurrentRoom");
		Messenger.Broadcast("MythicalPowerActivated");

	}

	int TimePassed(string stamp)
	{
		if (string.IsNullOrEmpty(stamp))
			return -1;
        System.DateTimeOffset dtFirst = Utils.ParseDate(stamp);
		// Whole seconds since the stamp, truncated: 90.7 seconds gives 90.
		int total = (int)((System.DateTimeOffset.Now - dtFirst).TotalSeconds);
		return total;
	}
}
