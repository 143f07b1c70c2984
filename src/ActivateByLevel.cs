/*
 * Keeps this object hidden until a player or lobby level reaches the configured threshold. Start
 * waits for the save to load, reads the current level and deactivates the object if that level is
 * too low. It then subscribes to the matching level-change message so that Activate can show the
 * object later.
 */
using UnityEngine;
using System.Collections;

public class ActivateByLevel : MonoBehaviour
{
    public LevelType type;
    public int level;
    
    /// <summary>
    /// Chosen in Start to match the level type, so that OnDestroy unsubscribes from the same
    /// message Start subscribed to.
    /// </summary>
    private string msg;

    IEnumerator Start()
    {
        while (!Game.SaveLoaded)
        {
            yield return null;
        }

        int currentLv;
        if (type == LevelType.PLAYER)
        {
            currentLv = Messenger.Request<int>("Get_Level");
            msg = "Set_Level";
        }
        else
        {
            currentLv = Messenger.Request<int>("Get_LobbyLevel");
            msg = "FinishLobbyUpgrade";
        }
        gameObject.SetActive(currentLv >= level);

        if (!gameObject.activeSelf)
        {
            Messenger.AddListener<int>(msg, Activate);
        }
    }

    void Activate(int lv)
    {
        // Unity's overloaded comparison makes this false once the component is destroyed, so a
        // message that arrives late does nothing.
        if (this != null && lv >= level)
        {
            gameObject.SetActive(true);
        }
    }

    void OnDestroy()
    {
        if (!Messenger.IsTableClean)
        {
            Messenger.RemoveListener<int>(msg, Activate);
        }
    }
}
