/*
 * Shows check-in progress within the current VIP level's band; Set fetches progress and level by
 * message, Refresh recomputes the band, and Increment animates one extra check-in, advancing the
 * level when its threshold is reached.
 */
using UnityEngine;
using DG.Tweening;


public class VipLevelProgress : MonoBehaviour {

	public UIProgressBar progressBar;
	public UILabel label;

	Guestbook.Progress progress;
	VipLevel vipLevel;
	int low;
	int high;

	int checkins;

	public float tweenTime = 1f;
	public Ease tweenEase = Ease.OutQuad;

	float GetValue(int current)
	{
		// Counts inclusively: low 5, high 10 and 7 check-ins give 3/6 = 0.5.
		return (float)((current - low) + 1) / (float)((high - low) + 1);
	}

	public void Set(string monsterKey)
	{
		progress = Messenger.Request<Guestbook.Progress, string>("GetGuestbookProgress", monsterKey);
		vipLevel = Messenger.Request<VipLevel, string>("GetVipLevel", monsterKey);

		Refresh();
	}

	public void Refresh()
	{
		checkins = progress.checkIns;
		low =  vipLevel == null ? 0 : vipLevel.checkins;
		// At the highest level there is no nextLevel, so the bar stays full.
		high = vipLevel == null ? 1 : (vipLevel.nextLevel == null ? low : vipLevel.nextLevel.checkins);
		label.text = string.Format("{0}/{1}", low, high);
		progressBar.value = GetValue(checkins);
	}

	public void Increment()
	{
		DOTween.To(()=> progressBar.value, x=> progressBar.value = x, GetValue(checkins + 1), tweenTime)
			.SetEase(tweenEase)
			.OnComplete(delegate() { 
				if (vipLevel == null)
				{
					vipLevel = Messenger.Request<VipLevel, string>("GetVipLevel", progress.monster.key);
				}
				else if (vipLevel.nextLevel != null && checkins + 1 == vipLevel.nextLevel.checkins)
				{
					vipLevel = vipLevel.nextLevel;
				}
				// Refresh rereads progress.checkIns, so the final bar shows the stored count
				// rather than checkins + 1.
				Refresh();
			});
	}
	
}
