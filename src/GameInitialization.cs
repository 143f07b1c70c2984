/*
 * Loads the game's data assets from CSV text and then switches on a list of waiting objects.
 * InitializeLocal parses each asset's bundled CSV. InitializeServer first decodes the server's
 * Base64 tables into a static dictionary, keyed by file name up to the first dot; GetData also
 * serves that dictionary. Both paths parse the same assets in the same order and end with
 * ActivateObjects, which Game calls directly for the Direct load type.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NORBERIO;
using System.Text;

public class GameInitialization : MonoBehaviour
{
    #region Static

    public enum LoadType { Server, Local, Direct }

    private static GameInitialization instance;

    /// <summary>
    /// Each InitializeServer call replaces this dictionary. GetData throws KeyNotFoundException for
    /// a name the dictionary lacks.
    /// </summary>
    private static Dictionary<string, string> dataTables = new Dictionary<string, string>();

    public static GameInitialization Instance { get { return instance; } }

    #endregion

    void Awake()
    {
        // Each Awake overwrites the static reference, so the most recently awakened instance is
        // returned.
        instance = this;
    }

    #region Members

    /// <summary>
    /// Game.AttemptLogin branches on this value: Server and Local parse data, and any other value
    /// only activates objects.
    /// </summary>
    public LoadType loadType;
    public GameObject[] activateWhenReady;

    public ProductAsset productAsset;
    public LevelUpAsset levelUpAsset;
    public LobbyLevelAsset lobbyLevelAsset;
    public RoomLimitsAsset roomLimitsAsset;
    public VipLevelsAsset vipLevelAsset;
    public TextAsset roomLimitsCsv;
    public DropTable[] dropTables;
    public TextAsset dropTablesCsv;
    public HappinessEvent happinessEvent;
    public RequestWeightData[] requestWeights;
    public TextAsset requestWeightCsv;
    public RoomPricesAsset roomPricesAsset;
    public TextAsset roomPricesCsv;
    public Plinko.BoardAsset boardAsset;
    public SpecialEventsManager specialEvents;

    #endregion

    #region Methods

    public void InitializeLocal()
    {
        productAsset.ParseServer(productAsset.csv.text);
        levelUpAsset.ParseServer(levelUpAsset.csv.text);
        lobbyLevelAsset.ParseServer(lobbyLevelAsset.csv.text);
        roomLimitsAsset.ParseServer(roomLimitsCsv.text);
        roomPricesAsset.ParseServer(roomPricesCsv.text);
        specialEvents.ParseServer(specialEvents.csv.text);
        vipLevelAsset.ParseServer(vipLevelAsset.csv.text);

        // The drop table CSV is parsed once, and every DropTable receives all of its rows.
        var tempResult = CSVParser.Parse(dropTablesCsv.text);
        foreach (var dropTable in dropTables)
            dropTable.ParseServer(tempResult);

        happinessEvent.ParseGroups(happinessEvent.groupCsv.text);
        happinessEvent.ParseEvents(happinessEvent.eventCsv.text);

        // Request weights follow the same pattern: one parse, and each entry receives all rows.
        var requestWeightResult = CSVParser.Parse(requestWeightCsv.text);
        foreach (var data in requestWeights)
            data.ParseServer(requestWeightResult);

        boardAsset.ParseServer(boardAsset.csv.text);

        // Local Assets are finished loading, Start the game
        ActivateObjects();
    }

    /// <summary>
    /// gameData values must be Base64 strings. Each key is cut before its first '.', so a key
    /// without a dot makes Substring throw, and two keys with the same prefix make Add throw.
    /// </summary>
    public void InitializeServer(System.Collections.Hashtable gameData)
    {
        dataTables = new Dictionary<string, string>();
        foreach (string key in gameData.Keys)
        {
            byte[] bytes = Convert.FromBase64String(gameData[key] as string);
            string dataString = Encoding.UTF8.GetString(bytes);

            string tableName = key.Substring(0, key.IndexOf('.'));

            dataTables.Add(tableName, dataString);
        }

        // Each table is looked up by the name of the asset's own TextAsset, which must match a key
        // prefix sent by the server.
        productAsset.ParseServer(dataTables[productAsset.csv.name]);
        levelUpAsset.ParseServer(dataTables[levelUpAsset.csv.name]);
        lobbyLevelAsset.ParseServer(dataTables[lobbyLevelAsset.csv.name]);
        roomLimitsAsset.ParseServer(dataTables[roomLimitsCsv.name]);
        roomPricesAsset.ParseServer(dataTables[roomPricesCsv.name]);
        specialEvents.ParseServer(dataTables[specialEvents.csv.name]);
        vipLevelAsset.ParseServer(dataTables[vipLevelAsset.csv.name]);

        var tempResult = CSVParser.Parse(dataTables[dropTablesCsv.name]);
        foreach (var dropTable in dropTables)
            dropTable.ParseServer(tempResult);

        happinessEvent.ParseGroups(dataTables[happinessEvent.groupCsv.name]);
        happinessEvent.ParseEvents(dataTables[happinessEvent.eventCsv.name]);

        var requestWeightResult = CSVParser.Parse(dataTables[requestWeightCsv.name]);
        foreach (var data in requestWeights)
            data.ParseServer(requestWeightResult);

        boardAsset.ParseServer(dataTables[boardAsset.csv.name]);

        // Server Assets are finished loading, Start the game
        ActivateObjects();
    }

    public void ActivateObjects()
    {
        // In both load paths this runs only after every asset has been parsed.
        foreach (var obj in activateWhenReady)
        {
            obj.SetActive(true);
        }
    }

    public static string GetData(string key)
    {
        return dataTables[key];
    }

    #endregion
}
