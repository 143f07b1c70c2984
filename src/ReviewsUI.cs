/*
 * Saves each incoming review into a stored '|'-separated string and shows it on screen. Start
 * subscribes AddReview to "AddReview". AddReview reads the stored string through "Get_Reviews",
 * appends the new entry, writes it back with "Set_Reviews", asks for a save, and then calls
 * ShowReview. ShowReview fills in the stars, name, flag and text, and swaps the monster skeleton
 * only when it has changed. Pressing R opens the reviews.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Text;
using UnityEngine;

public class ReviewsUI : MonoBehaviour {

	public UISprite[] starSprites;
	public UILabel nameLabel;
	public UISprite flag;
	public SkeletonAnimation monsterAnim;
	public UILabel reviewLabel;
	public UIGrid reviewGrid;

	void Start () {
		Messenger.AddListener<ReviewData>("AddReview", AddReview);
	}

	public void AddReview(ReviewData data) { 
		var builder = new StringBuilder();
		var key = Messenger.Request<string>("Get_Reviews");
		// One review per entry, newest last: monster index, stars and text, entries split by '|'.
		if(!string.IsNullOrEmpty(key)) {
			// The separator goes in only when earlier entries exist, so the first entry has no
			// leading '|'.
			builder.Append(key).Append('|');
		}
		builder.AppendFormat("{0},{1},{2}", data.monster.index, data.stars, data.text);
		Messenger.Broadcast<string>("Set_Reviews", builder.ToString());
		Messenger.Broadcast("SaveData");
		ShowReview(data);
	}

	public void ShowReview(ReviewData data) {
		for(int i = 0; i < starSprites.Length; i++) {
			// Stars up to the rating are fully opaque and the rest are half faded. For example, 3
			// stars across 5 sprites gives alpha 1, 1, 1, 0.5, 0.5.
			starSprites[i].alpha = i < data.stars ? 1f : 0.5f;
		}

		var monster = data.monster;
		nameLabel.text = monster.name;
		var countryData = DatabaseAsset<LocationData>.Get(monster.country);
		flag.spriteName = countryData.flag;
		reviewLabel.text = data.text;

		if(monsterAnim.skeletonDataAsset != monster.skeleton) {
			monsterAnim.skeletonDataAsset = monster.skeleton;
			// The animation name is cleared before Reset and set again afterwards, so the new
			// skeleton starts on its idle animation.
			monsterAnim.AnimationName = null;
			monsterAnim.Reset();
			monsterAnim.AnimationName = monster.name + "_idle";
		}
	}

	void Update () {
		if(Input.GetKeyDown(KeyCode.R)) {
			Messenger.Broadcast("OpenReviews");
		}
	}
}
