/*
 * Keeps the player's active goals and achievements with their progress, shows them in a two-tab
 * scrolling grid, and lets finished ones be claimed. After each scene load it loads or reactivates
 * the list and subscribes to Messenger events that add goals, change progress, open or close the
 * window and claim entries. Progress changes go through SetProgress, which notifies, updates rows,
 * saves and recounts claimable entries. Claiming removes an entry, marks it set and activates its
 * unlocks. State lives in activeGoals, currenttab and the static upToDate flag, and is written
 * back as one comma-separated string on every change.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;
using DisableLogging;
using Logger = DisableLogging.Logger;
using TMPro;
using UnityEngine;

public class GoalWindow : MonoBehaviour {

	public UIGrid grid;
	public UIScrollView scrollView;
	public UILabel tabname;

	public UISprite goalsprite;
	public UISprite achievesprite;
	public UISprite gWindowBGHeader;
	public UISprite gWindowBGFooter;

	private const int MAX_COMPLETED_GOALS = 3;

	//Slide in/out stats
	private const float SLIDE_OUT_DELAY = 0.5f;
	private const float SLIDE_OUT_TIME = 0.25f;
	private const float SLIDE_OUT_STAGGER_TIME = 0.2f;

	public UILabel numachievements;
	public UISprite achieveicon;


	/// <summary>
	/// Null until the first scene load creates it, and every handler relies on that. New entries
	/// are added at the front and loaded ones at the back, so list order is the display order of
	/// the goals tab.
	/// </summary>
	private LinkedList<GoalProgress> activeGoals;
	private string currenttab;
	private string defaultTab = "goals";

	/// <summary>
	/// Static, so it outlives this component. It is set from the saved marker or by the first Open,
	/// and it keeps Open from scanning the database for level-unlocked goals again.
	/// </summary>
	private static bool upToDate;

	static bool isOpen = false;
	public static bool IsOpen {
		get {
			return isOpen;
		}
	}

	private Color32 orangutan = new Color32(249,157,30,255);
	private Color32 greeen = new Color32(130,187,34,255);

	/// <summary>
	/// Level at which the achievements tab becomes usable; below it the tab only shows a popup and
	/// its icon is drawn at 20% alpha.
	/// </summary>
	private int FIRSTACHIEVEMENT_LEVEL = 3;

	// Called whenever a new scene is loaded
	void OnLevelWasLoaded(int a) {
		// The first load builds the list from saved data. Later loads keep the list and
		// re-activate the same entries ActivateGoal would: unfinished goals and every achievement.
		if (activeGoals == null) {
			activeGoals = new LinkedList<GoalProgress>();
			LoadGoals();
		} else {
			foreach (GoalProgress g in activeGoals) {
					if (g.value < g.goal.target || g.goal.flagAchievement) {
						g.goal.Activate();
					}
				}
		}
		foreach (GoalProgress gp in activeGoals) {
			if (gp.value >= gp.goal.target) {
				Messenger.Broadcast("GoalCompleted", gp.goal.key);
			}
		}

		// Runs 0.1 s later instead of inside this call.
		Invoke("CountClaimable",0.1f);

		Messenger.AddListener<GoalData, int>("UpdateGoal", UpdateGoal);
		Messenger.AddListener<GoalData, int>("SetGoalProgress", SetGoalProgress);
		Messenger.AddListener<string>("AddGoal", AddGoal);
		Messenger.AddListener<bool, string>("IsGoalActive", IsGoalActive);
		Messenger.AddListener("OpenGoals", Open);
		Messenger.AddListener("ClosedGoals", Close);
		Messenger.AddListener<GoalProgress>("ClaimGoal", ClaimGoal);
		Messenger.AddListener<int>("GetClaimableGoalsCount", CountClaimable);

	}

	public void DoneSliding(TweenPosition tween) {
		// The window counts as open only after the slide tween finishes playing forward; finishing
		// in reverse releases dragging through UnlockDrag.
		isOpen = tween.direction == AnimationOrTween.Direction.Forward;
		if (isOpen) { } else {
			Messenger.Broadcast("UnlockDrag", (MonoBehaviour)this);
		}
	}

	bool IsGoalActive(string goalName) {
		return activeGoals.Any(g => g.goal.key == goalName);
	}

	void LoadGoals() {
		// The saved string is comma-separated key.value entries, with a third .scrollweight part
		// for achievements, e.g. "a.2,b.5.3". The marker entry upToDate.0 restores the static
		// flag; the amount is parsed before the marker check, so the marker also needs a numeric
		// second part.
		string goalString = MonoSingleton<SaveManager>.Instance.Get<string>("Goals");
		if (!string.IsNullOrEmpty(goalString)) {
			string[] pairs = goalString.Split(',');
			foreach (string s in pairs) {
				string[] p = s.Split('.');
				string key = p[0];
				int amt = int.Parse(p[1]);
				if (key == "upToDate") {
					upToDate = true;
					continue;
				}
				GoalData goal = DatabaseAsset<GoalData>.Get(key);
				if (goal != null && goal.flagAchievement) {
					// An achievement entry without a third part keeps its database scrollweight.
					try {
					goal.scrollweight = int.Parse(p[2]);
					}
					catch(IndexOutOfRangeException) {}
				}
				// Keys missing from the database are skipped; loaded entries are added at the back
				// and not marked new.
				if (goal != null) {
					//Try to activate the goal if appropriate
					ActivateGoal(goal, false, amt);
				}
			}
		}
		Refresh(true);
		Messenger.Broadcast("CloseGoals");
	}

	public void goalClick() {
		// Colours and the grid are rebuilt only when the tab actually changes.
		if(currenttab!= "goals") {
			currenttab = defaultTab;
			turnGreen();
			Refresh(true);
		}
	}

	public void turnGreen() {
		tabname.text = currenttab;
		goalsprite.spriteName = "tab_null";
		achievesprite.spriteName = "tab_deselected";
		gWindowBGHeader.color = greeen;
		gWindowBGFooter.color = greeen;
	}

	/// <summary>
	/// Below the unlock level the tab stays as it is and only a floating hint appears.
	/// </summary>
	public void achieveClick() {
		var level = Messenger.Request<int>("Get_Level");
		if (level < FIRSTACHIEVEMENT_LEVEL) {
			Popup();
		} else {
			if (currenttab != "achievements") {
				currenttab = "achievements";
				tabname.text = currenttab;
				goalsprite.spriteName = "tab_deselected";
				achievesprite.spriteName = "tab_null";
				gWindowBGHeader.color = orangutan;
				gWindowBGFooter.color = orangutan;
				Refresh(true);
			}
		}
	}

	protected virtual void Popup() {
		// Spawns a FloatingText under this window showing the localised "TabAchievements" title
		// and "UnlocksAtText" filled with the unlock level. It rises 2 units over 3 s and fades
		// out between the 1 s and 2 s marks.
		var go = Instantiate(Resources.Load("FloatingText")) as GameObject;
		StringBuilder bla = new StringBuilder();
		bla.AppendFormat(Utils.Localize("UnlocksAtText"), FIRSTACHIEVEMENT_LEVEL);
		go.transform.parent = this.transform;
		var textMesh = go.GetComponent<TextMeshPro>();
		textMesh.text = string.Format("{0} {1}", Utils.Localize("TabAchievements"), bla.ToString());
		textMesh.transform.localPosition = Vector2.down * 1500;
		textMesh.color = new Color(1,1,1,1);
		textMesh.transform.DOMoveY(2, 3).SetRelative();
		DOTween.To(() => textMesh.color, c => textMesh.color = c, new Color(1, 1, 1, 0), 1).SetDelay(1);
	}

	public void setPink(int a) {
		// The badge shows the count of unclaimed finished achievements and is hidden at zero.
		if (a > 0) {
			numachievements.gameObject.SetActive(true);
			numachievements.text = a.ToString();
		} else {
			numachievements.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Goals keep list order, achievements are sorted by ascending scrollweight, and any other tab
	/// name falls back to goals. The result is lazy, so it reflects activeGoals when it is
	/// enumerated.
	/// </summary>
	IEnumerable<GoalProgress> filterGoals(LinkedList<GoalProgress> active, string type) {
		if (type == defaultTab) {
			return active.Where (g => !g.goal.flagAchievement).AsEnumerable();
		}
		if (type == "achievements") {
			return active.Where (g => g.goal.flagAchievement).OrderBy (g => g.goal.scrollweight);
		}
		// fallback
		return active.Where(g => !g.goal.flagAchievement).AsEnumerable();
	}

	/// <summary>
	/// Rebuilds the grid for the current tab, binds each row to its entry through prog.ui, and
	/// collects rows whose UpdateProgress returns true.
	/// </summary>
	void Refresh(bool initial) {
		var level = Messenger.Request<int>("Get_Level");
		if (level < FIRSTACHIEVEMENT_LEVEL) {
			achieveicon.color = new Color(1,1,1,0.2f);
		} else {
			achieveicon.color = Color.white;
		}
		List<GoalUIItem> claimable = new List<GoalUIItem>();

		grid.animateSmoothly = false;

		if (currenttab == null) {
			currenttab = defaultTab;
		}
		//This populates the grid
		var filtered = filterGoals(activeGoals, currenttab);

		Utils.PopulateGrid(filtered, grid,
						   (prog, t) => {
				var ui = t.GetComponent<GoalUIItem>();
				prog.ui = ui;
				if (ui.UpdateProgress(prog)) {
					claimable.Add(ui);
				}
			});

		// On the goals tab those rows move to the top. Each move places that row first, so they
		// end up in reverse order: claimable A then B gives B, A at the top.
		if (currenttab == defaultTab) {
			foreach (var c in claimable) {
				c.transform.SetAsFirstSibling();
			}
		}
		scrollView.ResetPosition();
	}

	void AddGoal(string goal) {
		//Find the asset
		GoalData data = DatabaseAsset<GoalData>.Get(goal);

		if (data == null) {
			Logger.LogError(string.Format("Goal '{0}' does not exist in the database", goal));
			return;
		}

		// Goals already set by a claim are never re-added. A goal that is already active makes
		// ActivateGoal return false, so nothing is refreshed or saved.
		if (data.IsSet) {
			return;
		}

		if (ActivateGoal(data, true)) {
			if (data.flagAchievement) {
				currenttab = "achievements";
			} else {
				currenttab = defaultTab;
			}
			Refresh(true);
			Messenger.Broadcast("AddedGoal");
			Save();
		}
	}

	bool ActivateGoal(GoalData goal, bool _new = true, int progress = 0) {
		// Entries are matched by GoalData reference, so a goal can be active only once.
		if (activeGoals.Any(g => g.goal == goal)) {
			return false;
		}

		var prog = new GoalProgress(goal, progress);
		prog.isNew = _new;

		if (_new) {
			activeGoals.AddFirst(prog);
		} else {
			activeGoals.AddLast(prog);
		}

		if (progress < goal.target || goal.flagAchievement) {
			goal.Activate();
		}
		return true;
	}

	void UpdateGoal(GoalData goal, int add) {
		SetProgress(goal, add, true);
	}

	void SetGoalProgress(GoalData goal, int val) {
		SetProgress(goal, val, false);
	}

	/// <summary>
	/// Only the first entry for the goal changes, and goals that are not active are ignored. With
	/// increment the value is added; otherwise it replaces the stored value.
	/// </summary>
	void SetProgress(GoalData goal, int val, bool increment) {
		GoalProgress prog = null;
		foreach (GoalProgress p in activeGoals) {
			if (p.goal == goal) {
				prog = p;
				break;
			}
		}

		if (prog == null) {
			return;
		}

		if (increment) {
			prog.value += val;
		} else {
			prog.value = val;
		}

		// Completion fires only when the value lands exactly on the target, e.g. target 10 reached
		// from 9 by adding 1. Plain goals are then deactivated, and the whole grid is rebuilt so
		// the claimable row moves to the top.
		if (prog.value == goal.target) {
			Messenger.Broadcast("GoalProgressed", prog);
			Messenger.Broadcast("ShowGoalNotfication", goal.Title, goal.flagAchievement ? Utils.Localize("AchievementCompleted") : Utils.Localize("GoalCompleted"));
			if (!goal.flagAchievement) {
				goal.Deactivate();
			} else {
				Logger.Log(string.Format("Goal {0} progress: {1}", goal.Title, prog.value));
				Messenger.Broadcast("GoalProgressed", prog);
			}
			Refresh(false);
		} else {
			Logger.Log(string.Format("Goal {0} progress: {1}", goal.Title, prog.value));
			// Plain goals in progress refresh their own row directly; prog.ui is set by the grid
			// fill in Refresh, so a goal not shown yet has none.
			if (!prog.goal.flagAchievement && prog.ui != null) {
				prog.ui.UpdateProgress(prog);
			}
			Messenger.Broadcast("GoalProgressed", prog);
		}

		Save();
		CountClaimable();
	}

	//Count cheev's completed and not claimed
	private int CountClaimable() {
		// Every finished entry counts toward the broadcast total, but only achievements feed the
		// badge. For example, two finished goals and one finished achievement send 3 and show 1.
		var total = 0;
		var additionalachievements = 0;
		foreach (GoalProgress gP in activeGoals) {
			if (gP.value >= gP.goal.target) {
				total++;
				if (gP.goal.flagAchievement) {
					additionalachievements++;
				}
			}
		}
		Messenger.Broadcast("ClaimableGoals", total);
		setPink(additionalachievements);
		return total;
	}

	void Save() {
		// The shared builder is cleared first; with no entries and no marker an empty string is
		// broadcast.
		sb.Length = 0;
		if (activeGoals.Any() || upToDate) {
			foreach (GoalProgress p in activeGoals) {
				if (p.goal.flagAchievement) {
					sb.AppendFormat("{0}.{1}.{2},", p.goal.key, p.value, p.goal.scrollweight);
				} else {
					sb.AppendFormat("{0}.{1},", p.goal.key, p.value);
				}
			}
			if (upToDate) {
				sb.AppendFormat("{0}.{1},", "upToDate", 0);
			}
			// Drops the trailing comma. The guard above ensures at least one entry was written.
			sb.Length--;
		}

		Messenger.Broadcast("Set_Goals", sb.ToString());
		Messenger.Broadcast("SaveData");
	}

	StringBuilder sb = new StringBuilder();

	void Close() {
		Messenger.Broadcast("HideCharacter");
	}

	void Open() {
		if (isOpen) {
			return;
		}
		currenttab = defaultTab;
		turnGreen();
		//On first open, we activate all goals that are unlocked and in the current level range
		if (!upToDate) {
			int currentLevel = Messenger.Request<int>("Get_Level");
			if (currentLevel < FIRSTACHIEVEMENT_LEVEL) {
				achieveicon.color = new Color(1,1,1,0.2f);
			} else {
				achieveicon.color = Color.white;
				// Every database goal with a levelstart at or below the current level;
				// ActivateGoal skips those already active.
				var unlocked = DatabaseAsset<GoalData>.Where(g => g.levelstart != null && g.levelstart <= currentLevel);

				foreach(GoalData data in unlocked) {
					ActivateGoal(data, true, 0);
				}
			}
			upToDate = true;
		}

		Refresh(false);
		grid.Reposition();

		HighlightNew();

		scrollView.ResetPosition();

		if (Messenger.Request<bool, string>("IsTutorialNameComplete", "TutorialGoals")) {
			Messenger.Broadcast("ShowDialogue", "doyle");
		}
		CountClaimable();
	}

	/// <summary>
	/// Highlights each grid row whose entry was added as new (by AddGoal, Open or an unlock) rather
	/// than loaded.
	/// </summary>
	public void HighlightNew() {
		foreach (GoalUIItem item in grid.transform.GetComponentsInChildren<GoalUIItem>()) {
			if (item.Progress.isNew) {
				item.Highlight();
			}
		}
	}

	void ClaimGoal(GoalProgress progress) {
		GoalData goal = progress.goal;
		// Only an entry still in the list and at or past its target is claimed. The steps after
		// this block run even when the claim is rejected.
		if (activeGoals.Contains(progress) && progress.value >= goal.target) {
			activeGoals.Remove(progress);
			goal.Set(true);

			//Check for unlocks
			if (goal.unlocks != null && goal.unlocks.Count > 0) {
				foreach (var goaltounlock in goal.unlocks) {
					GoalData newgoal = DatabaseAsset<GoalData>.Get(goaltounlock.key);
					if (!newgoal.IsSet) {
						if (goal.flagAchievement) {
							// An achievement unlocking one with the same message is treated as its
							// next tier. The old one is deactivated, and the new one takes its
							// scrollweight so it keeps the same place. Its progress starts from
							// the claimed value, e.g. claiming at 10 sets the next tier to 10.
							if (goal.message == newgoal.message) {
								goal.Deactivate();
								newgoal.scrollweight = goal.scrollweight;
								if (ActivateGoal(newgoal, true, 0)) {
									SetGoalProgress(newgoal, progress.value);
								}
								Messenger.Broadcast("AddedGoal");
							} else {
								if (ActivateGoal(newgoal)) {
									Messenger.Broadcast("AddedGoal");
								}
							}
						} else {
							if (ActivateGoal(newgoal)) {
								Messenger.Broadcast("AddedGoal");
							}
						}
					}
				}


				Refresh(false);
				HighlightNew();
			}
		}
		// Achievements rebuild with a smooth grid animation; goals spring the remaining rows into
		// place after a delay.
		if (goal.flagAchievement) {
			RefreshSmoothie(true);
		} else {
			StartCoroutine("Reflow");
		}
		Save();
		CountClaimable();
		var analyticsData = new Dictionary<string, string>
		{
			{"Key", progress.goal.key}
		};
		Messenger.Broadcast("LogAnalyticEvent", "GOAL_CLAIMED", analyticsData, false);
	}

	/// <summary>
	/// Works like Refresh without the level check or scroll reset. It animates when more than one
	/// row shows and moves claimable rows to the top on every tab. Count() enumerates the lazy
	/// filter and PopulateGrid enumerates it again.
	/// </summary>
	private void RefreshSmoothie(bool initial) {
		List<GoalUIItem> claimable = new List<GoalUIItem>();

		if (currenttab == null) {
			currenttab = defaultTab;
		}
		var filtered = filterGoals(activeGoals, currenttab);

		if (filtered.Count() <= 1) {
			grid.animateSmoothly = false;
		} else {
			grid.animateSmoothly = true;
		}

		Utils.PopulateGrid(filtered, grid,
						   (prog, t) => {
				var ui = t.GetComponent<GoalUIItem>();
				prog.ui = ui;
				if (ui.UpdateProgress(prog)) {
					claimable.Add(ui);
				}
			});

		foreach (var c in claimable) {
			c.transform.SetAsFirstSibling();
		}
	}

	/// <summary>
	/// Waits SLIDE_OUT_TIME (0.25 s), then springs each grid child with strength 5, in unscaled
	/// time, to y = -cellHeight × index. With cellHeight 100 the third child goes to y = -200.
	/// </summary>
	IEnumerator Reflow () {
		yield return new WaitForSeconds(SLIDE_OUT_TIME);
		grid.animateSmoothly = true;
		var children = grid.GetChildList();
		for (int i = 0; i < children.Count; ++i) {
			var t = children[i];
			var sp = SpringPosition.Begin(t.gameObject, t.localPosition, 5);
			sp.ignoreTimeScale = true;
			sp.worldSpace = false;
			sp.target = new Vector3(0, grid.cellHeight * -i, 0);
		}
	}
}
