/*
 * Keeps all saved values in PropertyAsset resources loaded from the SaveData folder and exposes
 * them through Messenger. For each entry key it registers Get_, Set_ and Mod_ messages, and shared
 * handlers recover the key from Messenger.CurrentMessage, so one generic callback serves every
 * key. Init adds the GetInt, GetFloat and GetString requests; the matching setters and the save
 * toggles are added on each level load. Reads and writes go to the first loaded asset that already
 * holds the key. Save writes each asset to PlayerPrefs, or to the server for network assets when
 * network saving is on and the connection is authenticated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;

/// <summary>
/// Provides a centralized save manager for all game data
/// </summary>
public class SaveManager : MonoSingleton<SaveManager>
{
    private const string SET_PREFIX = "Set_";
    private const string GET_PREFIX = "Get_";
    private const string MOD_PREFIX = "Mod_";

    /// <summary>
    /// Both the listener builders and key extraction cut messages at these lengths; Set_, Get_ and
    /// Mod_ are four characters each.
    /// </summary>
    private int setPrefixLength = SET_PREFIX.Length;
    private int getPrefixLength = GET_PREFIX.Length;
    private int modPrefixLength = MOD_PREFIX.Length;

    bool saveQueued = false;

    /// <summary>
    /// Scratch builder shared by key extraction and the Mod handlers; each use clears it first.
    /// </summary>
    StringBuilder sb = new StringBuilder(128);
    PropertyAsset[] assets;

    public override void Init()
    {
        // Get, Set and the asset lookups call Init and retry whenever Initialized is false. The
        // early return stops repeated calls from loading assets and adding listeners again.
        if (Initialized)
        {
            return;
        }

        var assetsArray = Resources.LoadAll<PropertyAsset>("SaveData");
        assets = new PropertyAsset[assetsArray.Length];
        for (int i = 0; i < assetsArray.Length; ++i)
        {
            var asset = assetsArray[i];
            assets[i] = asset;
            SetupListeners(asset.Entries);

            // Network assets load from PlayerPrefs only while network saving is off; otherwise
            // nothing is loaded for them here, and SetAssetByName can fill an asset from a string.
            if (asset.isNetwork == false || Game.networkSavesEnabled == false)  // then load from pref
            {
                LoadPrefs(asset);
            }
        }

        Messenger.AddListener<int, string>("GetInt", Get<int>);
        Messenger.AddListener<float, string>("GetFloat", Get<float>);
        Messenger.AddListener<string, string>("GetString", Get<string>);

        Messenger.AddListener("SaveData", Save);

        Messenger.MarkAsPermanent("SaveData");
        Messenger.MarkAsPermanent("GetInt");
        Messenger.MarkAsPermanent("GetFloat");
        Messenger.MarkAsPermanent("GetString");
    }

    void OnLevelWasLoaded(int level)
    {
        // The setters and the save toggles are registered on every level load, not in Init.
        Messenger.AddListener<string, int>("SetInt", Set<int>);
        Messenger.AddListener<string, float>("SetFloat", Set<float>);
        Messenger.AddListener<string, string>("SetString", Set<string>);

        Messenger.AddListener("EnableSaving", Enable);
        Messenger.AddListener("DisableSaving", Disable);
    }

    void SetupListeners(IDictionary<string, object> dict)
    {
        // Each builder keeps its prefix and is cut back to it for every key, so key Gold yields
        // Set_Gold, Get_Gold and Mod_Gold.
        StringBuilder setter = new StringBuilder(SET_PREFIX);
        StringBuilder getter = new StringBuilder(GET_PREFIX);
        StringBuilder mod = new StringBuilder(MOD_PREFIX);

        foreach (var pair in dict)
        {
            setter.Length = setPrefixLength;
            setter.Append(pair.Key);
            string setIntMessage = setter.ToString();

            getter.Length = getPrefixLength;
            getter.Append(pair.Key);
            string getIntMessage = getter.ToString();

            mod.Length = modPrefixLength;
            mod.Append(pair.Key);
            string modMessage = mod.ToString();

            var value = pair.Value;

            // The entry's current value decides the listener types. Only int and float entries get
            // a Mod handler, and values of any other type get no listeners, although all three
            // names are still marked permanent.
            if (value is int)
            {
                Messenger.AddListener<int>(getIntMessage, GetCallback<int>);
                Messenger.AddListener<int>(setIntMessage, SetCallback<int>);
                Messenger.AddListener<int>(modMessage, ModIntCallback);
            }
            else if (value is string)
            {
                Messenger.AddListener<string>(getIntMessage, GetCallback<string>);
                Messenger.AddListener<string>(setIntMessage, SetCallback<string>);
            }
            else if (value is float)
            {
                Messenger.AddListener<float>(getIntMessage, GetCallback<float>);
                Messenger.AddListener<float>(setIntMessage, SetCallback<float>);
                Messenger.AddListener<float>(modMessage, ModFloatCallback);
            }

            Messenger.MarkAsPermanent(getIntMessage);
            Messenger.MarkAsPermanent(setIntMessage);
            Messenger.MarkAsPermanent(modMessage);
        }
    }

    void Enable()
    {
        // Saving at once lets network assets be uploaded right away; Disable only affects later
        // saves.
        Game.networkSavesEnabled = true;
        Save();
    }

    void Disable()
    {
        Game.networkSavesEnabled = false;
    }

    /// <summary>
    /// returns the key portion from the message
    /// </summary>
    string GetKeyFromMessage(string msg, int prefixLength)
    {
        // Cuts the prefix off, so Mod_Gold with prefix length 4 gives Gold.
        sb.Length = 0;
        sb.Append(msg, prefixLength, msg.Length - prefixLength);
        return sb.ToString();
    }

    T GetCallback<T>()
    {
        // Messenger.CurrentMessage is the name of the message being handled, which is how a shared
        // callback learns its key.
        return GetFromMessage<T>(Messenger.CurrentMessage);
    }

    void SetCallback<T>(T val)
    {
        SetFromMessage(Messenger.CurrentMessage, val);
    }

    void ModIntCallback(int val)
    {
        // Mod is a read plus a Set broadcast: with Gold at 100, Mod_Gold with -30 broadcasts
        // Set_Gold 70, so every Set_Gold listener also sees the new value.
        string key = GetKeyFromMessage(Messenger.CurrentMessage, modPrefixLength);
        int current = Get<int>(key);

        sb.Length = 0;
        key = sb.Append(SET_PREFIX).Append(key).ToString();

        Messenger.Broadcast<int>(key, current + val);
    }

    void ModFloatCallback(float val)
    {
        string key = GetKeyFromMessage(Messenger.CurrentMessage, modPrefixLength);
        float current = Get<float>(key);

        sb.Length = 0;
        key = sb.Append(SET_PREFIX).Append(key).ToString();
        Messenger.Broadcast<float>(key, current + val);
    }

    T GetFromMessage<T>(string msg)
    {
        string key = GetKeyFromMessage(msg, getPrefixLength);
        return Get<T>(key);
    }

    void SetFromMessage<T>(string msg, T val)
    {
        string key = GetKeyFromMessage(msg, setPrefixLength);
        Set(key, val);
    }

    /// <summary>
    /// Query a value from the save manager (it checks all types of save assets)
    /// </summary>
    public T Get<T>(string key)
    {
        if (Initialized)
        {
            object val;
            // Assets are searched in load order, and the first one holding the key wins.
            foreach (var asset in assets)
            {
                if (asset.Entries.TryGetValue(key, out val))
                {
                    try
                    {
                        // Unboxing needs the exact stored type, so asking an int entry for a float
                        // throws InvalidCastException. The error is logged and the search moves on
                        // to later assets, ending at default(T) if none matches.
                        return (T)val;
                    }
                    catch (Exception e)
                    {
                        DisableLogging.Logger.LogError(e.ToString());
                    }
                }
            }
        }
        else
        {
            Init();
            return Get<T>(key);
        }

        return default(T);
    }

    /// <summary>
    /// Sets a property on the SaveManager
    /// </summary>
    public void Set<T>(string key, T val)
    {
        if (Initialized)
        {
            foreach (var asset in assets)
            {
                // Only the first asset that already has the key is written; an unknown key is
                // dropped without adding an entry.
                if (asset.Entries.ContainsKey(key))
                {
                    asset.Set(key, val);
                    break;
                }
            }
        }
        else
        {
            Init();
            Set(key, val);
        }
    }

    public PropertyAsset GetAssetByName(string name)
    {
        if (Initialized)
        {
            foreach (var asset in assets)
            {
                if (asset.name == name)
                {
                    return asset;
                }
            }

            return null;
        }
        else
        {
            Init();
            return GetAssetByName(name);
        }
    }

    public void SetAssetByName(string name, string data)
    {
        if (Initialized)
        {
            foreach (var asset in assets)
            {
                if (asset.name == name)
                {
                    // Replaces the named asset's contents from the serialized string; if no asset
                    // has that name, nothing happens.
                    asset.LoadFromString(data);
                    break;
                }
            }
        }
        else
        {
            Init();
            SetAssetByName(name, data);
        }
    }

    /// <summary>
    /// Save all of the property assets
    /// </summary>
    public void Save()
    {
        foreach (var asset in assets)
        {
            // Network assets go to the server only when network saving is on and the connection is
            // Authenticated, and only PlayerSaveData and HotelSaveData have upload calls.
            if (asset.isNetwork == true && Game.networkSavesEnabled == true && NORBERIO.LGSingleton<NORBERIO.Network.LGServerCommunication>.Instance.State == NORBERIO.Network.LGServerCommunication.LGServerState.Authenticated)
            {
                switch (asset.name)
                {
                    case "PlayerSaveData":
                        NORBERIO.LGSingleton<NORBERIO.Network.LGServerCommunication>.Instance.SavePlayerProfile(asset.GetSingleString());
                        break;
                    case "HotelSaveData":
                        NORBERIO.LGSingleton<NORBERIO.Network.LGServerCommunication>.Instance.SaveHotelProfile(asset.GetSingleString());
                        break;
                }
            }
            else if (asset.isNetwork == false || Game.networkSavesEnabled == false)
            {
                SavePrefs(asset);
            }
        }
    }

    void LoadPrefs(PropertyAsset asset)
    {
        // Keys are copied into a list, so the loop walks a snapshot while asset.Set writes
        // entries.
        List<string> keys = asset.Keys.ToList();

        if (PlayerPrefs.HasKey("_Version"))
        {
            int savedVersion = PlayerPrefs.GetInt("_Version");

            // The asset's own _Version is read before the stored prefs overwrite it, so the
            // shipped version is compared with the saved one. A mismatch reports SaveDataOutOfDate
            // after a short delay, and loading still goes ahead.
            if (asset.Keys.Contains("_Version"))
            {
                int currVersion = asset.Get<int>("_Version");

                DisableLogging.Logger.Log(String.Format("Save data old: {0}, new {1}", savedVersion, currVersion));
                if (currVersion != savedVersion)
                {
                    StartCoroutine(PopupOutOfDate(savedVersion, currVersion));
                }
            }
        }

        foreach (string key in keys)
        {
            if (PlayerPrefs.HasKey(key))
            {
                // The entry's default value picks which PlayerPrefs getter reads the stored value;
                // keys with no stored value keep the default.
                object val = asset.Entries[key];
                if (val is int)
                {
                    asset.Set(key, PlayerPrefs.GetInt(key));
                }
                else if (val is float)
                {
                    asset.Set(key, PlayerPrefs.GetFloat(key));
                }
                else if (val is string)
                {
                    asset.Set(key, PlayerPrefs.GetString(key));
                }
            }
        }
    }

    void SavePrefs(PropertyAsset asset)
    {
        // Every int, float and string entry is written; entries of other types are not saved.
        foreach (var prop in asset.Entries)
        {
            string key = prop.Key;
            if (prop.Value is int)
            {
                PlayerPrefs.SetInt(key, (int)prop.Value);
            }
            else if (prop.Value is float)
            {
                PlayerPrefs.SetFloat(key, (float)prop.Value);
            }
            else if (prop.Value is string)
            {
                PlayerPrefs.SetString(key, (string)prop.Value);
            }
        }
    }

    IEnumerator PopupOutOfDate(int _old, int _new)
    {
        yield return new WaitForSeconds(0.5f);

        Messenger.Broadcast<int, int>("SaveDataOutOfDate", _old, _new);
    }
}
