/*
 * Handles visiting another player's hotel: after each scene load, if the game is not at home, it
 * disables input, fills the visit labels and opens the visit UI.
 */
using UnityEngine;

public class VisitWindow : MonoBehaviour {

    public UILabel soft;
    public UILabel third;
    public UILabel hard;
    public UILabel level;
    public UILabel username;

    private Game game;

    void Awake()
    {
        game = FindObjectOfType<Game>();
        Messenger.AddListener("SceneFinishedLoad", CheckIsHome);
    }
    public void SetVisitInfo()
    { 
        // These values are read before PlayerSaveData is set to the local player's data, so the
        // labels show what SaveManager held beforehand.
        soft.text = SaveManager.Instance.Get<int>("SoftCurrency").ToString();
        third.text = SaveManager.Instance.Get<int>("ThirdCurrency").ToString();
        hard.text = SaveManager.Instance.Get<int>("HardCurrency").ToString();
        level.text = SaveManager.Instance.Get<int>("Level").ToString();
        username.text = string.Format("{0}'s Hotel", game.foreignPlayerUsername);
        SaveManager.Instance.SetAssetByName("PlayerSaveData", game.localPlayerData);
        Messenger.Broadcast<int>("Mod_SoftCurrency", 0);
        Messenger.Broadcast<int>("Mod_HardCurrency", 0);
        Messenger.Broadcast<int>("Mod_ThirdCurrency", 0);
    }

    public void ReturnHome()
    {
        // isHome is set before logging out, so CheckIsHome skips the visit UI after the next scene
        // load.
        game.isHome = true;
        LockedGridSpace.maskString = null;
        SceneManager.Instance.LogoutWithoutError();
    }

    void CheckIsHome()
    {
        if (!game.isHome) {
            Game.DisableInput(this);
            SetVisitInfo();
            Messenger.Broadcast("OpenVisit");
        }
    }

}
