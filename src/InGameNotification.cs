/*
 * Shows queued title and description pairs, received on the Messenger event named by message, one
 * at a time. Each one pops in from 0.6 to full scale with an elastic ease and waits
 * notificationDelay seconds. It then slides off to the left and shrinks to zero, and the next one
 * shows if any are queued.
 */
using DG.Tweening;
using UnityEngine;

using System.Linq;
using System.Collections.Generic;

public class InGameNotification : MonoBehaviour {

	public string message;
	public UILabel description;
	public UISprite bg;

	public Vector3 startPos;

	public ColorizedLabel title;

	public float notificationDelay = 2;

	List<Notificiation> stack;

	struct Notificiation
	{
		public string title;
		public string desc;
	}

	Tweener tween;

	void OnLevelWasLoaded() {
		Messenger.AddListener<string, string>(message, QueueNotification);
		stack = new List<Notificiation>();
		transform.localScale = Vector3.zero;
	}

	Notificiation current;

	void QueueNotification(string title, string desc) {
		Notificiation newNotification;
		newNotification.title = title;
		newNotification.desc = desc;

		stack.Add(newNotification);

		// Only the first queued item starts showing here; Hide chains the rest.
		if (stack.Count == 1)
		{
			Show();
		}
	}

	void Show () {

		Messenger.Broadcast("GoalCompletedSfx");
		current = stack.FirstOrDefault();

		title.text = current.title;
		description.text = current.desc;

		transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
		transform.localPosition = startPos;

		tween.Kill();

		tween = DOTween.To(() => transform.localScale, s => transform.localScale = s, Vector3.one, 0.5f)
			.SetEase(Ease.OutElastic)
			.OnComplete(() =>
				Invoke("Hide", notificationDelay)
			);
	}

	void Hide() {
		Vector3 target = new Vector3();
		target.y = startPos.y;
		// The off-screen x is the screen width plus half the background width, negated: 1080 and
		// 400 give -1280.
		target.x = -1 * (Screen.width + bg.width / 2);

		tween.Kill();
		tween = DOTween.To(() => transform.localPosition, s => transform.localPosition = s, target, 0.5f)
			.SetEase(Ease.InQuad)
			.OnComplete(() => {
				transform.localScale = Vector3.zero;
				stack.Remove(current);
				if (stack.Any())
				{
					Show();
				}
			});
	}

}
