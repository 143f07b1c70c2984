/*
 * Shows a title and description popup below the object sent through "SetPoiPopup", and LateUpdate
 * keeps it following that object. The popup pops in, stays about three seconds and then shrinks
 * away on its own. A UI click on anything other than the current POI shrinks it early and plays
 * the hide sound.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class PoiPopup : MonoBehaviour 
{
	private const float PADDING = 0.1f;
	private const float SCALE_TIME = .5f;
	private const float TIME_ON_SCREEN = 3f;

	public TextMeshPro title;
	public TextMeshPro description;
	public tk2dBaseSprite bg;
	private GameObject currentPOI;

	#region MonoBehaviour
	void Awake()
	{
		Messenger.AddListener<GameObject, string, string>("SetPoiPopup", Set);
		UICamera.onClick += Close;
	}

	void Start()
	{
		bg.transform.localScale = Vector3.zero;
	}
	#endregion

	void Set(GameObject target, string _title, string _desc)
	{
		this.currentPOI = target;
		title.text = _title;
		description.text = _desc;

		#region Tweening
		// Killing the transform's tweens stops both the previous pop and the pending shrink, so
		// each Set restarts the timing: the pop runs from 0 to 0.5 s and the shrink from 3 to 3.5
		// s.
		this.bg.transform.DOKill(false);
		this.bg.transform.localScale = Vector3.one * 0.6f;
		this.bg.transform.DOScale(Vector3.one, SCALE_TIME).SetEase(Ease.OutElastic);
		this.bg.transform.DOScale(Vector3.zero, SCALE_TIME).SetEase(Ease.Linear).SetId(this.bg.transform).SetDelay(TIME_ON_SCREEN);
		#endregion

		Messenger.Broadcast("ShowToolTipSFX");
	}

	void LateUpdate()
	{
		if (this.currentPOI != null)
		{
			BoxCollider2D poiCollider = currentPOI.GetComponent<BoxCollider2D>();

			Vector3 targetPosition = currentPOI.transform.position;
			// Every offset is scaled by localScale.x. For example, collider height 2, zero offset
			// and scale 1 place the popup 1.1 units below the POI's position.
			targetPosition.y -= (poiCollider.size.y / 2) * this.transform.localScale.x;
			targetPosition.y -= PADDING * this.transform.localScale.x;
			targetPosition.y += poiCollider.offset.y * this.transform.localScale.x;

			targetPosition.x += poiCollider.offset.x * this.transform.localScale.x;

			this.transform.position = targetPosition;
		}
	}

	void Close(GameObject go)
	{
		if (this.currentPOI != null && go != this.currentPOI)
		{
			this.bg.transform.DOKill(false);
			this.bg.transform.DOScale(Vector3.zero, SCALE_TIME).SetEase(Ease.Linear).SetId(this.bg.transform);

			Messenger.Broadcast("HideToolTipSFX");
		}

		UICamera.onClick -= Close;
	}

	void OnDestroy()
	{
		UICamera.onClick -= Close;
	}
}
