/*
 * A lobby goals indicator driven by goal messages. It shows or hides its icon folder depending on
 * whether the saved goals string is empty. It swaps the icon between the exclamation, check and
 * goals sprites. It bobs the folder to flag news and plays its UI tweeners forward or in reverse
 * as the base UI layer gains or loses focus. waitingClaim holds the keys of completed goals that
 * have not been claimed, so closing the goals still shows the check. A click opens the goals only
 * when the base layer is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LobbyDoyle : MonoBehaviour {

	public tk2dSprite icon; 
	public tk2dSprite callout;
	
	UITweener[] tweens;

	Vector3 ogPosition;

	bool showingCallout;
	bool bopping;
	bool canSeeGoals;
	
	List<string> waitingClaim; 

	void Awake() {
	
		Messenger.AddListener( "AddedGoal", OnNewGoal );
		Messenger.AddListener( "ClosedGoals", CloseGoalIndicator );
		Messenger.AddListener( "ActivateDoyle", Activate );
		Messenger.AddListener<string>( "Set_Goals", OnGoalUpdated );
		Messenger.AddListener<string>( "GoalCompleted", OnGoalCompleted );
		Messenger.AddListener<string>( "GoalClaimed", OnGoalClaimed );

		waitingClaim = new List<string>();

		Transform goal = icon.transform.parent;
		// The rest position is taken from the TweenPosition's end value, and Bop bobs relative to
		// it.
		ogPosition = goal.GetComponent<TweenPosition>().to;

		tweens = goal.GetComponentsInChildren<UITweener>();
	}

	void Start() {
		
	}

	void OnDestroy() {
	
		Messenger.RemoveListener<string>( "Set_Goals", OnGoalUpdated );
	}

	void Activate() {
	
		gameObject.GetComponent<Collider2D>().enabled = true;
		canSeeGoals = true;

		OnGoalUpdated( Messenger.Request<string>("Get_Goals") );
	}

	void OnGoalUpdated( string save ) {
		
	 	// A null or empty save hides the folder and disables this component, which stops Update.
	 	if( string.IsNullOrEmpty( save ) ) {
			icon.transform.parent.gameObject.SetActive( false );
			enabled = false;
		}
		else {
			icon.transform.parent.gameObject.SetActive( true );
			enabled = true;
		}
	}

	void Update() {
	
		// Tweens play only when the base-layer state changes, not every frame.
		if( showingCallout ) {

			if( !UIElement.OnBaseUILayer ) {
			
				foreach( UITweener tween in tweens) {
					tween.PlayReverse();
				}

				showingCallout = false;
			}
		}
		else if( UIElement.OnBaseUILayer ) {
		
			foreach( UITweener tween in tweens) {
				tween.PlayForward();
			}
			
			showingCallout = true;
		}
	}

	void OnNewGoal() {
	
		// A pending check mark is not replaced by the exclamation.
		if( icon.CurrentSprite.name != "Icon_check" ) {

			icon.SetSprite( "Icon_exclamation" );
		}

		icon.transform.parent.localPosition = ogPosition;

		// The folder is revealed only after Activate has set canSeeGoals.
		if( canSeeGoals && !icon.gameObject.activeInHierarchy ) {
		
			icon.transform.parent.gameObject.SetActive( true );
		}

		if( !bopping ) {
		
			bopping = true;
			// Started by name so that CloseGoalIndicator can stop it with StopCoroutine("Bop");
			// bopping prevents a second copy.
			StartCoroutine( "Bop" );
		}
	}

	void CloseGoalIndicator() {

		// A goal that is completed but not claimed keeps the check icon after the goals close.
		if( waitingClaim.Count > 0 ) {
			icon.SetSprite( "Icon_check" );
		}
		else {
	
			icon.SetSprite( "Icon_goals" );
		}

		StopCoroutine( "Bop" );
		bopping = false;
		icon.transform.parent.localPosition = ogPosition;
	}

	/// <summary>
	/// Each cycle rises 0.3 units over 0.25 seconds, falls back over 0.25 seconds, then waits 2
	/// seconds, and repeats until stopped.
	/// </summary>
	IEnumerator Bop() {
	
		Transform folder = icon.transform.parent;
		Vector3 dest = ogPosition + Vector3.up * 0.3f;

		folder.localPosition = ogPosition;

		bopping = true;

		yield return null;
		while( true ) {
		
			for( float t = 0; t < 0.25f; t += Time.deltaTime ) {
		
				folder.localPosition = Vector3.Lerp( ogPosition, dest, t / 0.25f );
			
				yield return null;
			}
		
			// The lerp loop stops just short of t reaching 1, so the end positions are set exactly
			// here.
			folder.localPosition = dest;
			yield return null;

			for( float t = 0; t < 0.25f; t += Time.deltaTime ) {
		
				folder.localPosition = Vector3.Lerp( dest, ogPosition, t / 0.25f );
			
				yield return null;
			}
		
			folder.localPosition = ogPosition;

			yield return new WaitForSeconds( 2 );
		}
	}


	public void Click() {
	
		if( UIElement.OnBaseUILayer ) {
		
			Messenger.Broadcast( "DeselectCurrentRoom" );
			Messenger.Broadcast( "OpenGoals" );
		}
	}


	void OnClick() {
	
		Click();
	}

	void OnGoalCompleted( string key ) {
		
		waitingClaim.Add( key );

		icon.SetSprite( "Icon_check" );

		icon.transform.parent.localPosition = ogPosition;

		if( canSeeGoals && !icon.gameObject.activeInHierarchy ) {
		
			icon.transform.parent.gameObject.SetActive( true );
		}

		if( !bopping ) {
		
			bopping = true;
			StartCoroutine( "Bop" );
		}
	}

	void OnGoalClaimed( string key ) {

		// Removes one occurrence of the key; a key that was never added changes nothing.
		waitingClaim.Remove( key );
	}
}
