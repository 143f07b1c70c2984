/*
 * Tracks whether Plinko has been played today. Entering Plinko marks the day as played unless the
 * play came from an ad, and that flag is answered over the messenger. The last played date goes
 * both to a messenger key and to the end of the save string. On load, a date from the messenger
 * wins over the saved one, and the room calls for attention when it is open, complete and not yet
 * played.
 */
using System;
using System.Collections.Generic;

public class ArcadeRoom : BuildableServiceRoom {

    private DateTimeOffset lastDatePlayed;
    private bool hasPlayedToday;

	protected override void Start() {
		base.Start();
		Messenger.AddListener("EnterPlinko", OnEnterPlinko);
		Messenger.AddListener<bool>("HasPlayedPlinkoToday", HasPlayedToday);
	}

    protected override void Undim() {
        if (progressBarWasActive || buildState == BuildState.READY) {
            progressBar.gameObject.SetActive(true);
        }
        dim.SetActive(false);
    }

    protected override void CheckUpgradeAvailable(int a) {

    }

    /// <summary>
    /// Reads level, build state, opened flag, timestamp, then the SubLoad fields; if the data ends
    /// after the state, the room loads closed with a null timestamp.
    /// </summary>
    public override void Load(IEnumerator<string> se) {
        se.MoveNext();
        buildingLevel = int.Parse(se.Current);
        se.MoveNext();
        BuildState state = (BuildState)int.Parse(se.Current);
        string timestamp = null;

        if(se.MoveNext()) {
            opened = se.Current == "y";
            timestamp = se.MoveNext() ? se.Current : string.Empty;
            SubLoad(se);
        } else {
            opened = false;
        }          

        StartInState(state, timestamp);
    }

	private bool HasPlayedToday() {
		return hasPlayedToday;
	}

	private void OnEnterPlinko() {
		// The OR keeps an earlier true, so a later ad play never clears the flag.
		hasPlayedToday |= !Plinko.Manager.PlayedFromAd;
		if(indicator != null) {
			Destroy(indicator);
		}
	}

    private bool SameDay {
        get {
            DateTimeOffset now = DateTimeOffset.Now;
            // Day of year plus year means 23:59 and 00:01 on the next day count as different days.
            return now.DayOfYear == lastDatePlayed.DayOfYear && now.Year == lastDatePlayed.Year;
        }
    }

    protected override void SubLoad(IEnumerator<string> se) {
        base.SubLoad(se);
        string targetPlayed = Messenger.Request<string>("Get_PlinkoLastPlayed");
        if (string.IsNullOrEmpty(targetPlayed)) {
            if (se.MoveNext()) {
                lastDatePlayed = Utils.ParseDate(se.Current);
                hasPlayedToday = SameDay;
            }
        }
        else {
            lastDatePlayed = Utils.ParseDate(targetPlayed);
            hasPlayedToday = SameDay;
        }
    
        if(opened && buildState == BuildState.COMPLETE && !hasPlayedToday) {
            CallAttention();
        }
    }

    protected override void SubSave() {
        base.SubSave();
        // The date is set only when it is not already today, so repeated saves keep the first
        // date.
        if (hasPlayedToday && !SameDay && !Plinko.Manager.PlayedFromAd) {
            lastDatePlayed = DateTimeOffset.Now;
            Messenger.Broadcast("Set_PlinkoLastPlayed", lastDatePlayed.ToString());
        }
        saveData.AppendFormat(",{0}", lastDatePlayed.ToString());
    }

    protected override void BuildComplete() {
        base.BuildComplete();
        Save(true);
        CallAttention();
    }

	protected override void OnResourceChanged(ConsumableData d) {
    }
}
