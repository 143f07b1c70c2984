/*
 * A dropped floater that the player clicks to collect. It joins FloaterManager.dropped in Start
 * and leaves it in ReachTarget. While a UI layer other than the base one is open, and that layer
 * is not listed in exceptUILayers, its collider stays off. A click picks a camera, plays the
 * collect animation, floats the icon with quantity and then notifies callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FloatFlopCollect : FloatToUI {

	public BoxCollider2D collider;
	public SkeletonAnimation monsterAnim;
	public string[] exceptUILayers;
	
	protected override void Awake()
	{
		base.Awake();
		monsterAnim.gameObject.SetActive(false);
		glow.gameObject.SetActive(true);
	}
	
	void Start () {
		if(Application.loadedLevelName.Equals("Travel"))
		{
			transform.localScale = Vector3.one;
		}
		FloaterManager.dropped.Add(this);
	}
	
	void OnEnable()
	{
		collider.enabled = true;
		glow.gameObject.SetActive(true);
	}

	protected override void FinishAppear ()
	{
		if(collider != null)
		{
			skelAnim.state.SetAnimation(0, "idle", true);
			
			// Blocks clicks behind other UI layers; ActivateOnBase turns the collider back on once
			// the base layer returns.
			if(!UIElement.OnBaseUILayer && !exceptUILayers.Contains(UIElement.CurrentLayer))
			{
				collider.enabled = false;
				StartCoroutine(ActivateOnBase());
			}
		}
	}
	
	private IEnumerator ActivateOnBase()
	{
		while(!UIElement.OnBaseUILayer)
		{
			yield return null;
		}
		
		if(collider != null)
		{
			collider.enabled = true;
		}
	}

	public void PlayCollect()
	{
		skelAnim.state.SetAnimation(0, "collect", false);
	}

	public void Clicked()
    {
		if(Application.loadedLevelName.Equals("Travel"))
		{
			Camera mainCam = GameObject.Find("MainCamera").GetComponent<Camera>();
			Camera secCam = GameObject.Find("SecondaryCam").GetComponent<Camera>();
			
			// In Travel, whichever of the two cameras is nearer to this object becomes currentCam.
			if(Vector3.Distance(mainCam.transform.position, transform.position) < Vector3.Distance(secCam.transform.position, transform.position))
			{
				currentCam = mainCam;
			}
			else 
			{
				currentCam = secCam;
			}
		}
		else
		{
			currentCam = UICamera.FindCameraForLayer(skelAnim.gameObject.layer).cachedCamera;
		}
		
		// Turning the collider off first stops a second click from collecting again.
		collider.enabled = false;
		PlayCollect();
		icon.transform.localScale = Vector3.one;
		textMesh.gameObject.SetActive(true);
		FadeText();
		glow.gameObject.SetActive(false);

		FloatIcon(quantity);

		if(callback != null)
		{
			callback(Event.Clicked, this, metaData);
		}
    }

	public override void BeginAnimation ()
	{
		base.BeginAnimation ();
		textMesh.gameObject.SetActive(false);
		glow.transform.localScale = Vector3.one;
	}

	protected override void ReachTarget ()
	{
		base.ReachTarget ();
		FloaterManager.dropped.Remove(this);
	}
}
