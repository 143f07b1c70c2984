/*
 * Links the signed-in Google Play Games player to a server account, or restores a server account
 * already tied to that player. Awake registers Messenger listeners and activates the Play Games
 * platform. AttemptLinkAccount starts the server's "Linking" coroutine and signs the player in.
 * OnPlayerAuthenticated then asks the server about the player's id and shows a confirm popup wired
 * to BindAccount or RestoreAccount. Close and the success path share
 * LGServerCommunication.Instance.isLinking to stop that coroutine.
 */
using UnityEngine;
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using NORBERIO;
using NORBERIO.Network;


public class LinkAccount : MonoBehaviour
{
	public UIButton linkAccountButton;
	public UILocalize linkAccountDescription;
	public UILabel username;
	
	/// <summary>
	/// Set only in the already-linked branch of OnPlayerAuthenticated; RestoreAccount stores it as
	/// the new refresh token, so it relies on that branch having run first.
	/// </summary>
	private string restoreRefreshToken;
	
	private BoxCollider linkAccountButtonCollider;
	
	void Awake()
	{
		Messenger.AddListener("AttemptLinkAccount", AttemptLinkAccount);
		Messenger.AddListener<bool>("IsAccountLinked", IsAccountLinked);
		Messenger.AddListener("CloseLinkAccount", Close);
		Messenger.MarkAsPermanent("AttemptLinkAccount");
		Messenger.MarkAsPermanent("IsAccountLinked");
		Messenger.MarkAsPermanent("CloseLinkAccount");
		
		// Must be cached before InputChange, which reads this collider.
		linkAccountButtonCollider = linkAccountButton.GetComponent<BoxCollider>();
		
		InputChange();
		
		// Activate the Google Play Unity plugin
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .Build();
        PlayGamesPlatform.InitializeInstance(config);
        
        if(Debug.isDebugBuild)
        {
        	PlayGamesPlatform.DebugLogEnabled = true;
        }
        
        PlayGamesPlatform.Activate();
	}
	
	bool IsAccountLinked()
	{
		return LGServerCommunication.Instance.LinkedState == LGServerCommunication.LGLinkedState.Linked;
	}
	
	public void InputChange()
	{
		// Keeps the collider in step with the button so a disabled button does not keep its
		// collider enabled.
		linkAccountButtonCollider.enabled = linkAccountButton.isEnabled;
	}
	
	public void AttemptLinkAccount()
	{	
		// Returns early while a link attempt is already in progress.
		if(LGServerCommunication.Instance.isLinking == true)
		{
			return;
		}
		
		// Started by name so Close and OnPlayerAuthenticated can stop it with the same string.
		LGServerCommunication.Instance.StartCoroutine("Linking");
	
		if (Social.Active.localUser.authenticated)
	    {
	    	OnPlayerAuthenticated();
	    }
    	else 
    	{
	        Social.localUser.Authenticate((bool success) =>
	        {
	            if (success)
	            {
	                OnPlayerAuthenticated();            
	            } else
	            {
	            	// A failed sign-in goes through Close, which stops the coroutine and shows the
	            	// login-failed alert.
	            	Close();
	            }
	            
	        });
		}
	}
	
	void CloseIOS(string result)
	{
		Close();
	}
	
	void Close()
	{
		if(LGServerCommunication.Instance.isLinking == true)
		{
			LGServerCommunication.Instance.StopCoroutine("Linking");
			LGServerCommunication.Instance.isLinking = false;
		}	
		
		UIElement.PopToBase();
		Handheld.StopActivityIndicator();

		// Every call shows this failure alert, including calls from the CloseLinkAccount message
		// and CloseIOS.
		Messenger.Broadcast<string, string, string>("AlertPopup",  "Login Failed", Utils.Localize("LinkAccountFailedLoginAndroid"), "Icon_na");
	}
	
	void OnPlayerAuthenticated()
    {
    	LGServerCommunication.Instance.FindLinkAccount(Social.localUser.id, delegate(LGServerCommunication.LGResponse findLinkAccountResponse)
		{
			if(findLinkAccountResponse.Success == true)
			{
				// Stop the Linking coroutine if it is still running
				if(LGServerCommunication.Instance.isLinking == true)
				{
					LGServerCommunication.Instance.StopCoroutine("Linking");
					LGServerCommunication.Instance.isLinking = false;
				}
				
				UIElement.PopToBase();
				Handheld.StopActivityIndicator();
				
				// A result of 0 means no server account is tied to this id; any other value takes
				// the restore branch, which reads a refresh_token from the same response.
				int result = (int)findLinkAccountResponse.Object["result"];
				
				if(result == 0)
				{
					// Account not linked
					ConfirmInfo confirmInfo = new ConfirmInfo();
					confirmInfo.title = "Link Account";
					confirmInfo.desc = Utils.Localize("LinkAccountBindAndroid");
					// The popup receives BindAccount as its callback; RestoreAccount plays the
					// same role in the other branch.
					confirmInfo.callback = BindAccount;
					Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", confirmInfo);
				}
				else
				{
					restoreRefreshToken = (string)findLinkAccountResponse.Object["refresh_token"];
					
					// Account linked
					ConfirmInfo confirmInfo = new ConfirmInfo();
					confirmInfo.title = "Restore Account";
					confirmInfo.desc = Utils.Localize("LinkAccountRestoreAndroid");
					confirmInfo.callback = RestoreAccount;
					Messenger.Broadcast<ConfirmInfo>("ConfirmPopup", confirmInfo);
				}
			}
		});
    }
	
	public void BindAccount()
	{
		LGServerCommunication.Instance.BindAccount(Social.localUser.userName, Social.localUser.id, delegate(LGServerCommunication.LGResponse bindAccountResponse)
		{
			if(bindAccountResponse.Success == true)
			{
				LGServerCommunication.Instance.LinkedState = LGServerCommunication.LGLinkedState.Linked;
				LGServerCommunication.Instance.Username = Social.localUser.userName;
				
				// Acts on the components of this object, not on linkAccountButton, so the link
				// action is switched off once the bind succeeds.
				GetComponent<BoxCollider>().enabled = GetComponent<UIButton>().isEnabled = false;
				
				// The key changes along with the text, so a later re-localization still shows the
				// disabled description.
				linkAccountDescription.key = "LinkAccountDescriptionDisabledAndroid";
				linkAccountDescription.GetComponent<UILabel>().text = Utils.Localize("LinkAccountDescriptionDisabledAndroid");
				
				username.text = "Username: " + Social.localUser.userName;
			}
		});
	}
	
	public void RestoreAccount()
	{
		// Avoid sending saves to the server, otherwise, it would override the account being restored in the server!
		Game.networkSavesEnabled = false;
	
		// Cancel the invokes, not to override the account being restored in the server!
		LGServerCommunication.Instance.CancelInvoke();
	
		// Clean repeat controller PlayerPrefs
	
		string discardRepeatCounterPPKey = "DiscardRepeat";
		string discardRepeatTypePPKey = "DiscardRepeatType";
		string discardRepeatStartPPKey = "DiscardRepeatStart";
		string discardRepeatEndPPKey = "DiscardRepeatEnd";
		
		// GetInt returns 0 when the key is missing. With an end value of 3, the keys
		// "DiscardRepeat3" and "DiscardRepeatType3" are deleted; with none stored, the keys ending
		// in 0 are deleted.
		int enddr = PlayerPrefs.GetInt(discardRepeatEndPPKey);
		PlayerPrefs.DeleteKey(discardRepeatCounterPPKey+enddr.ToString());
		PlayerPrefs.DeleteKey(discardRepeatTypePPKey+enddr.ToString());
		PlayerPrefs.DeleteKey(discardRepeatStartPPKey);
		PlayerPrefs.DeleteKey(discardRepeatEndPPKey);
		
		// Replace refresh token and relogin
		PlayerPrefs.SetString("RefreshToken", restoreRefreshToken);
		// Written to disk before the logout, so the relogin that follows reads the restored token.
		PlayerPrefs.Save();
		
		// Do it from SceneManager
		SceneManager.Instance.LogoutWithoutError();
	}
}
