/*
 * Opens a mission offer showing the requesting monster's idle animation, the description and the
 * country. When accepted, it records the mission into the comma-separated Missions string. Open
 * must run before Accept or Decline, as both act on the stored mission.
 */
using UnityEngine;
using System.Text;
using DG.Tweening;
using Spine.Unity;

public class MissionWindow : MonoBehaviour {

	public SkeletonAnimation 						monsterAnim;
	public UISprite									rewardThumb;
	public UILabel									desc;
	public UILabel									country;
	public UISprite									flag;

	MonsterData										monster;
	MissionData										mission;
	StringBuilder									sb;
	
	void Start () {
		Messenger.AddListener<MissionData, MonsterData>("OpenMissionWindow", Open);
		sb = new StringBuilder();
	}

	void Open (MissionData _mission, MonsterData _monster) {
		Messenger.Broadcast("MissionWindow");

		monster = _monster;
		mission = _mission;
		
		monsterAnim.skeletonDataAsset = _monster.skeleton;
		monsterAnim.Reset();
		
		sb.Length = 0;
		string skin;
		// Custom monsters animate by their skin name and others by their own name, each followed
		// by _idle.
		if ( monster.custom ) {
			skin = monster.skin;
		}
		else {
			skin = monster.name;
		}
		
		sb.AppendFormat("{0}_idle", skin);
		monsterAnim.AnimationName = sb.ToString();
		
		desc.text = mission.Description;
		rewardThumb.spriteName = "thumb_gift";
		rewardThumb.MakePixelPerfect();
		
		var location = DatabaseAsset<LocationData>.Get(mission.country);
		country.text = Utils.Localize(location.title);
		flag.spriteName = location.flag;
	}
	
	public void Accept () {
		string missions = Messenger.Request<string, string>("GetString", "Missions");
		sb.Length = 0;
		
		// An empty store becomes "key,country"; otherwise the result is the old text, then the
		// key, then the country, joined by commas.
		if ( string.IsNullOrEmpty(missions) ) {
			sb.AppendFormat("{0},", mission.key);
		}
		else {
			sb.AppendFormat("{0},{1},", missions, mission.key);
		}
		sb.Append(mission.country);
		
		mission.requesting = false;
		mission = null;
	
		Messenger.Broadcast("SetString", "Missions", sb.ToString());
		Messenger.Broadcast("SaveData");
	}
	
	public void Decline () {
		mission.requesting = false;
	}
	
}
