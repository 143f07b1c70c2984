/*
 * Drives a start-up setup screen. Input fields pick a starting level and a lobby level, and
 * toggles set music volume and which tutorials are disabled. StartGame writes these choices into
 * the save data, starts the cheat level and asks Global to load the scene. Changing either level
 * field turns the tutorial toggle off and rewrites the tutorial mask. The level window is looked
 * up in Start, so StartGame needs Start to have run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class CountrySelection : MonoBehaviour
{
    public string homeContinent;
    public string homeCountry;
    public string tutorialCountry;
    public string[] disableTutorials;
    public UIInput startLevel;
    public UIInput lobbyLevel;
    public UIToggle tutorialToggle;
    public UIToggle musicToggle;


    private Dictionary<string, List<string>> countryDict = new Dictionary<string, List<string>>();
    private LevelUpWindow levelWindow;

    private int startCheatLevel;
    private int startLobbyLevel;

    private int AlphaSort(string left, string right)
    {
        return left.CompareTo(right);
    }

    void Start()
    {
        levelWindow = GameObject.Find("Elements/Center").transform.Find("LevelUpWindow").GetComponent<LevelUpWindow>();
        Invoke("SetDefaults", 0.1f);
    }

    public void StartGame()
    {	
		// Lobby is stored as the raw input text followed by fixed fields; for example, input "5"
		// gives "5,2,-". The parsed startLobbyLevel is not used here.
		MonoSingleton<SaveManager>.Instance.Set("Lobby", string.Format("{0},2,-", lobbyLevel.value));
        levelWindow.StartCheatLevel(startCheatLevel);
        
        GameObject.Find("Global").SendMessage("LoadSceneForReal");
        Destroy(gameObject);
    }

    void OnDestroy()
    {
    }

    public void MusicToggle()
    {
        DarkTonic.MasterAudio.PersistentAudioSettings.MusicVolume = musicToggle.value ? 1 : 0;
    }

    public void TutorialToggle(UIToggle toggle)
    {
        if(toggle.value) {
            MonoSingleton<SaveManager>.Instance.Set("TutorialMask", string.Empty);
        }
        else {
            var tutMgr = FindObjectOfType<TutorialManager>();
            // A 64-bit mask. For each name in disableTutorials, the first tutorial whose fsmName
            // matches has its index bit set; names with no match are skipped.
            var s = new BitmaskString(64);

            foreach(var t in disableTutorials) {
                foreach(var d in tutMgr.asset.tutorials) {
                    if(d.fsmName == t) {
                        s.Set(d.index, true);
                        break;
                    }
                }
            }

            MonoSingleton<SaveManager>.Instance.Set("TutorialMask", s.Text);
        }
    }

    public void StartLevelChanged() 
    {
        // If parsing fails, TryParse leaves startCheatLevel at 0, and StartGame passes that 0 on.
        // Any level above 1 turns tutorials off, and TutorialToggle is called directly so the mask
        // is rewritten from the toggle's new value.
        if (int.TryParse(startLevel.value, out startCheatLevel))
        {
            startCheatLevel = int.Parse(startLevel.value);
            if (startCheatLevel > 1)
            {
                tutorialToggle.Set(false);
                TutorialToggle(tutorialToggle);
            }
        }
    }

    public void StartLobbyChanged()
    {
        if (int.TryParse(lobbyLevel.value, out startLobbyLevel))
        {
            startLobbyLevel = int.Parse(lobbyLevel.value);
            // The lobby uses a lower threshold than the start level: any lobby level above 0 turns
            // tutorials off.
            if (startLobbyLevel > 0)
            {
                tutorialToggle.Set(false);
                TutorialToggle(tutorialToggle);
            }
        }
    }
}
