/*
 * Map country markers that share a static list and respond to Messenger broadcasts. The first
 * marker to wake creates the list and registers the handlers, and every marker adds itself, loads
 * its LocationData by key, fills in its flag and labels, and then hides. ActivateCountries shows
 * the markers whose keys are listed and remembers that list, MarkVisited tints and badges visited
 * ones, and Get looks markers up.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using TMPro;
using DG.Tweening;

public class MapLocation : MonoBehaviour {
    /// <summary>
    /// This list stays null until a marker wakes. Clearing it to null makes the next marker to wake
    /// start a fresh list and register the handlers again.
    /// </summary>
    public static List<MapLocation> countries;
    /// <summary>
    /// The most recent non-null key list given to ActivateCountries, replayed by
    /// ActivateLastCountries.
    /// </summary>
    private static List<string> last;
    public string key;
    public tk2dSprite flag;
    public tk2dSprite center;
    public tk2dSprite node;
    public tk2dSprite visited;
    public TextMeshPro title;
    public TextMeshPro subtitle;

    MaintainSize maintainSize;
    private LocationData data;
    private BoxCollider2D collider;

    public LocationData Data
    {
        get
        {
            return data;
        }
    }

    private void ClearCountries()
    {
        ClearCountriesFoSho();
    }

    public static void ClearCountriesFoSho()
    {
        countries = null;
    }

    void Awake()
    {
        // Only the first marker registers the handlers. They belong to that instance but act only
        // on the static list.
        if (countries == null)
        {
            countries = new List<MapLocation>();
            Messenger.AddListener<List<string>>("ActivateCountries", ActivateCountries);
            Messenger.AddListener("ActivateLastCountries", ActivateLastCountries);
            Messenger.AddListener("HideAllCountries", HideAllCountries);
            Messenger.AddListener("ExitingTravel", ClearCountries);
            Messenger.AddListener<List<string>>("MarkVisitedCountries", MarkVisited);
        }

        maintainSize = GetComponent<MaintainSize>();
        collider = GetComponent<BoxCollider2D>();
		countries.Add(this);
        data = DatabaseAsset<LocationData>.Get(key);

        flag.SetSprite(data.flag);
        title.text = Utils.Localize(data.title);

        subtitle.text = Utils.Localize(data.subTitle);

		node.gameObject.SetActive (true);
		node.color = ColourPalette.yellowTextFill;
		// Each marker starts inactive until an ActivateCountries broadcast lists its key.
		gameObject.SetActive (false);
    }

    void ActivateCountries(List<string> keys)
    {
        // Every call also re-enables colliders and hides every visited badge. So MarkVisited must
        // follow it, as the detective broadcasts them.
        if (keys != null)
            last = keys;
        for (int i = 0; i < countries.Count; i++)
        {
            countries[i].gameObject.SetActive(keys.Contains(countries[i].key));
            countries[i].collider.enabled = true;
            countries[i].visited.gameObject.SetActive(false);
        }
    }

    void HideAllCountries()
    {
        for (int i = 0; i < countries.Count; i++)
            countries[i].gameObject.SetActive(false);
    }

    void ActivateLastCountries()
    {
        ActivateCountries(last);
    }

    void OnClick()
    {
        // A visited marker only shows a dialogue whose localization key joins "Explain", the clue
        // key and this location's key.
        if (visited.gameObject.activeInHierarchy)
        {
            ClueData clue = DatabaseAsset<ClueData>.Get(Messenger.Request<string>("Get_CurrentClue"));
            Messenger.Broadcast<DialogueCharacter.Options>("Dialogue+", new DialogueCharacter.Options { character = "douglas", messages = new string[] { Utils.Localize("Explain" + clue.key + data.key) }, skeletonData = null, allowOverUI = true });
            return;
        }
        // Otherwise the marker opens the country window for this location, centres the camera and
        // signals that a destination was chosen.
        Messenger.Broadcast<LocationData>("SetCountryWindow", data);
        Messenger.Broadcast("OpenCountryWindow");

        Messenger.Broadcast<GameObject, Vector3, float, bool>("SetCameraTarget", gameObject, Vector3.zero, 0.5f, false);
        Messenger.Broadcast("SelectDestination");
    }

    void MarkVisited(List<string> keys)
    {
        // Changes only the listed markers, giving them the light blue node and the visited badge.
        // The others stay as they are.
        for (int i = 0; i < countries.Count; i++)
        {
            if (keys.Contains(countries[i].key))
            {
                countries[i].collider.enabled = true;
                countries[i].node.color = ColourPalette.lightBlueTitleFill;
                countries[i].visited.gameObject.SetActive(true);
            }
        }
    }

    public static MapLocation Get(string _key)
    {
        // Linear search that returns the first marker with the key, or null.
        for (int i = 0; i < countries.Count; i++)
        {
            if (countries[i].key == _key)
                return countries[i];
        }
        return null;
    }

    public static MapLocation Get(LocationData _data)
    {
        for (int i = 0; i < countries.Count; i++)
        {
            // Compares the data objects with ==, so a marker is found only if it holds that data.
            if (countries[i].Data == _data)
                return countries[i];
        }
        return null;
    }
}
