/*
 * Shows four edge handles around a selected buildable room and hides them again, driven by the
 * ShowRoomHandles and HideRoomHandles messages. Showing places each handle half the room's width
 * or height, in grid nodes times nodeSize, from the centre. It then plays a punch-scale and a
 * fade-in and starts a coroutine that follows the room every frame. Hiding punches and fades out.
 * When that tween completes it deactivates the handles and clears room, which ends the follow
 * loop.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;

public class RoomHandles : MonoBehaviour {
	public tk2dSprite up;
	public tk2dSprite down;
	public tk2dSprite left;
	public tk2dSprite right;
	
	private HotelGrid hotelGrid;
	private BuildableRoom room;
	private Tweener tween;
	private Vector3 defaultScale;

	private tk2dSprite sUp;
	private tk2dSprite sDown;
	private tk2dSprite sLeft;
	private tk2dSprite sRight;
	private List<tk2dSprite> tkSprites;

	private float alpha;
	private Color color;

	void Start() {
		Messenger.AddListener<BuildableRoom>("ShowRoomHandles", ShowHandles);
		Messenger.AddListener("HideRoomHandles", HideHandles);

		defaultScale = new Vector3(1, 1, 1);

		tkSprites = new List<tk2dSprite>();

		tkSprites.Add(up.GetComponent<tk2dSprite>());
		tkSprites.Add(down.GetComponent<tk2dSprite>());
		tkSprites.Add(left.GetComponent<tk2dSprite>());
		tkSprites.Add(right.GetComponent<tk2dSprite>());

		hotelGrid = GameObject.FindGameObjectWithTag("HotelGrid").GetComponent<HotelGrid>();

		color = up.GetComponent<tk2dSprite>().color;
	}

	void ShowHandles(BuildableRoom _room) {
		// Service rooms never get handles.
		if(_room is ServiceRoom) {
			return;
		}

		room = _room;
		
		up.gameObject.SetActive(true);
		down.gameObject.SetActive(true);
		left.gameObject.SetActive(true);
		right.gameObject.SetActive(true);
		
		// For a room 3 nodes high with nodeSize 64, up sits at y = 96 and down at y = -96.
		up.transform.localPosition = new Vector3(0, (room.height / 2f) * hotelGrid.nodeSize, 0);
		down.transform.localPosition = new Vector3(0, (-room.height / 2f) * hotelGrid.nodeSize, 0);
		left.transform.localPosition = new Vector3((-room.width / 2f) * hotelGrid.nodeSize, 0, 0);
		right.transform.localPosition = new Vector3((room.width / 2f) * hotelGrid.nodeSize, 0, 0);
		
		tween.Kill();
		// Resetting the scale first means an interrupted punch can't leave the handles at a
		// drifted scale.
		transform.localScale = defaultScale;
		tween = transform.DOPunchScale(new Vector3(0.25f, 0.25f, 0), 0.25f);
		Fade(0.25f, 1f);
		tween.SetEase(Ease.InOutQuad);

		StartCoroutine(PositionOnRoom());
	}

	IEnumerator PositionOnRoom() {
		// The loop runs until HideHandles' completion callback sets room to null.
		while(room != null) {
			transform.position = room.transform.position;
			yield return null;
		}
	}

	void HideHandles() {
		tween.Kill();
		tween = transform.DOPunchScale(new Vector3(0.25f, 0.25f, 0), 0.25f).OnComplete(() => {
			up.gameObject.SetActive(false);
			down.gameObject.SetActive(false);
			left.gameObject.SetActive(false);
			right.gameObject.SetActive(false);
			room = null;
		});

		Fade(1, 0.25f);
	}
	
	/// <summary>
	/// Tweens a local alpha and writes it into every handle's alpha on each update, keeping RGB. It
	/// runs apart from the tween field.
	/// </summary>
	void Fade(float initial, float end) {
		float alpha = initial;
		DOTween.To(()=> alpha, x=> alpha = x, end, 0.25f).SetEase(Ease.InOutQuad).OnUpdate(() => {
			foreach(tk2dSprite t in tkSprites) {
				t.color = new Color(t.color.r, t.color.g, t.color.b, alpha);
			}
		});
	}
}
