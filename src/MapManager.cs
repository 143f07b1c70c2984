/*
 * Runs the travel world map. Awake registers Messenger listeners, puts the Vectrosity canvas into
 * world space, and loads two asset bundles, each parented under the background anchor or under
 * this object. Start waits one frame, then sets up timed treasure spawning from the saved count
 * and timestamp, and places photo icons from the server. The hotel marker is placed from a
 * "my_photo" entry or from the device location. Treasure state is saved through SaveManager after
 * every change, so time spent away can be credited as spawns on the next load.
 */
using UnityEngine;
using DG.Tweening;
using DisableLogging;
using System;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;
using NORBERIO.Network;

public class MapManager : MonoSingleton<MapManager>
{
    // Data
    public static bool locationFound;

    /// <summary>
    /// Reads through Instance, so it needs a live manager. It returns mapHotel's position even
    /// while mapHotel is inactive.
    /// </summary>
    public static Vector3 HotelLocation { get { return Instance.mapHotel.transform.position; } }

    public GameObject mapHotel;
    public tk2dSprite mapHotelBackground;

    public GameObject mapPhoto;
    public GameObject mapTreasure;

    /// <summary>
    /// Scales the adjusted latitude and longitude into world units. For example, longitude 90
    /// becomes 90/√2 ≈ 63.64, then × 0.115 ≈ 7.32 units right of mapCenter.
    /// </summary>
    public float Ratio = .115f;

    public Transform mapCenter;

    // Associated Components
    public GameObject backgroundAnchor;
    
    public GameObject treasures;
    public GameObject photos;

    // Properties
    RealTimer treasureTimer;
    /// <summary>
    /// Number of treasures currently on the map, saved under "TreasureCount". treasureMaxCount caps
    /// it, and treasureSpawnTime is the number of seconds between spawns.
    /// </summary>
    private int treasureCount;
    private int treasureMaxCount;
    private float treasureSpawnTime;

    private void Awake()
    {
        // Initialize Listeners
        Messenger.AddListener("SwitchToDetective", SwitchToDetective);
        Messenger.AddListener("SwitchToHotel", SwitchToHotel);

        Messenger.AddListener<MapMonster>("SetCurrentMonster", SetCurrentMonster);
        Messenger.AddListener("Accelerate", AccelerateCurrentMonster);

        Messenger.AddListener("OpenTreasure", OpenTreasure);

        Vectrosity.VectorLine.SetupVectorCanvas();
        // World space lets lines drawn from world positions line up with the map sprites.
        VectorLine.canvas.renderMode = RenderMode.WorldSpace;
        VectorLine.canvas.sortingLayerName = "Default";
        VectorLine.canvas.sortingOrder = 0;
        VectorLine.canvas.gameObject.layer = LayerMask.NameToLayer("Default");
        VectorLine.canvas.transform.localPosition = Vector3.one;

        Messenger.Broadcast("UnloadUnusedAssets");

        // Created here so that StartTreasureTimer, called from Start, always has a timer to
        // initialize.
        treasureTimer = gameObject.AddComponent<RealTimer>();

        AssetBundleManager.Instance.LoadBundle("travel/worldmap", OnBackgroundLoaded);
        AssetBundleManager.Instance.LoadBundle("travel/poi", OnPoiLoaded);
    }

    private void OnBackgroundLoaded(string bundleName, AssetBundle bundle)
    {
        // Only the bundle's first GameObject is used. An empty bundle makes this index throw.
        var prefab = bundle.LoadAllAssets<GameObject>()[0];
        NGUITools.AddChild(backgroundAnchor, prefab);
    }

    private void OnPoiLoaded(string bundleName, AssetBundle bundle)
    {
        var prefab = bundle.LoadAllAssets<GameObject>()[0];
        NGUITools.AddChild(gameObject, prefab);
    }
    
    private IEnumerator Start()
    {
        // Waiting one frame lets other scene objects finish Awake and begin Start before the
        // broadcasts below.
        yield return null;

        Messenger.Broadcast("OpenTravelBase");
        
        InitializeTreasures();

        InitializePhotos();
        
        // Coming back from the Detective scene leaves the current music unchanged.
        if (SceneManager.Instance.PreviousScene != "Detective")
        {
            Messenger.Broadcast("DGMChangeSong", DynamicMusicController.DEFAULT_PLAYLIST, DynamicMusicController.DETECTIVE_MUSIC, gameObject.transform, 5f);
        }
    }

    #region Treasures
    private void InitializeTreasures()
    {
        treasureMaxCount = Messenger.Request<int, string>("GetIntProperty", "TreasureMaxCount");
        treasureSpawnTime = Messenger.Request<float, string>("GetFloatProperty", "TreasureSpawnTime");
        
        treasureCount = SaveManager.Instance.Get<int>("TreasureCount");

        if (treasureCount < treasureMaxCount)
        {
            var lastTreasureSpawnTime = SaveManager.Instance.Get<string>("TreasureTime");
            // No stored timestamp means no timer has run yet, so a full-length timer starts now.
            if (string.IsNullOrEmpty(lastTreasureSpawnTime))
            {
                StartTreasureTimer(treasureSpawnTime);
            }
            else
            {
                // Credits spawns for the time away. With a spawn time of 600 s and 1500 s elapsed,
                // treasuresToSpawn is 2.5 and remaining is 300. From count 1 with max 5, the new
                // count is 3 and a 300 s timer starts. From count 3, 3 + 2 ≥ 5, so the count
                // clamps to 5.
                var duration = DateTimeOffset.Now - Utils.ParseDate(lastTreasureSpawnTime);
                float treasuresToSpawn = (float)duration.TotalSeconds / treasureSpawnTime;
                float remaining = (float)duration.TotalSeconds % treasureSpawnTime;
                if (treasureCount + (int)treasuresToSpawn >= treasureMaxCount)
                {
                    // At the cap no timer is started. OpenTreasure restarts it when the count
                    // drops below the cap.
                    treasureCount = treasureMaxCount;
                    SaveManager.Instance.Set<int>("TreasureCount", treasureCount);
                    SaveManager.Instance.Save();
                }
                else
                {
                    treasureCount += (int)treasuresToSpawn;

                    // Backdating the saved start by the leftover seconds keeps later offline
                    // calculations aligned to whole spawn intervals.
                    StartTreasureTimer(treasureSpawnTime - remaining, DateTimeOffset.Now.AddSeconds(-remaining).ToString());

                    SaveManager.Instance.Set<int>("TreasureCount", treasureCount);
                    SaveManager.Instance.Save();
                }
            }
        }
        
        // Every counted treasure is spawned anew, so positions from earlier sessions are not kept.
        for (int i = 0; i < treasureCount; i++)
        {
            SpawnTreasure();
        }
    }

    /// <summary>
    /// Saves the timer's start time before arming it, so a reload can measure elapsed time. A null
    /// lastSpawnTime means the timer starts now.
    /// </summary>
    private void StartTreasureTimer(float length, string lastSpawnTime = null)
    {
        // Start Timer, store time we started timer
        if (lastSpawnTime == null)
        {
            SaveManager.Instance.Set<string>("TreasureTime", DateTimeOffset.Now.ToString());
        }
        else
        {
            SaveManager.Instance.Set<string>("TreasureTime", lastSpawnTime);
        }
        SaveManager.Instance.Save();
        
        treasureTimer.Initialize(TimeSpan.FromSeconds(length), EndTreasureTimer, null, true);
    }

    /// <summary>
    /// Fires once per interval. It adds, saves and shows one treasure, and rearms only while the
    /// count stays under the cap.
    /// </summary>
    private void EndTreasureTimer(RealTimer rt)
    {
        treasureCount++;

        SaveManager.Instance.Set<int>("TreasureCount", treasureCount);
        SaveManager.Instance.Save();
        
        SpawnTreasure();

        if (treasureCount < treasureMaxCount)
        {
            StartTreasureTimer(treasureSpawnTime);
        }
    }

    private void SpawnTreasure()
    {
        var treasure = Instantiate(mapTreasure) as GameObject;
        treasure.transform.parent = treasures.transform;
        // Random point in x −12..12 and y −7..7. The prefab's z is kept.
        treasure.transform.position = new Vector3(UnityEngine.Random.Range(-12f, 12f), UnityEngine.Random.Range(-7f, 7f), treasure.transform.position.z);
    }

    private void OpenTreasure()
    {
        treasureCount--;
        SaveManager.Instance.Set<int>("TreasureCount", treasureCount);
        SaveManager.Instance.Save();
        
        // A timer is only idle at the cap, so it restarts only on the step from max to max−1. With
        // max 5, opening one at 5 restarts the timer; opening one at 4 leaves the running timer
        // alone.
        if (treasureCount == treasureMaxCount - 1)
        {
            StartTreasureTimer(treasureSpawnTime);
        }
    }

    #endregion // Treasures

    private void InitializePhotos()
    {
        // A failed response places nothing and leaves the hotel marker in its scene state.
        LGServerCommunication.Instance.GetPhotoCollection(delegate(LGServerCommunication.LGResponse getPhotoCollectionResponse) {
            
            if (getPhotoCollectionResponse.Success)
            {
                var photoList = (Hashtable)getPhotoCollectionResponse.Object["photos"];
                
                // With no "my_photo" entry, the hotel is positioned from the device location.
                // Otherwise it stays hidden but is still moved to the photo's coordinates below.
                if (!photoList.ContainsKey("my_photo"))
                {
                    StartCoroutine(SetMapHotel());
                }
                else
                {
                    mapHotel.SetActive(false);
                }

                foreach (string key in photoList.Keys)
                {
                    var photo = (Hashtable)photoList[key];

                    var usernameText = (string)photo["user_name"];
                    var countryText = (string)photo["country"];

                    // Parsing via ToString accepts both string and numeric values. float.Parse
                    // uses the current culture.
                    var longitude = float.Parse(photo["longitude"].ToString());
                    var latitude = float.Parse(photo["latitude"].ToString());

                    var icon = Instantiate(mapPhoto) as GameObject;
                    icon.name = key;
                    icon.transform.parent = photos.transform;
                    icon.SetActive(true);
                    PhotoIcon pi = icon.GetComponent<PhotoIcon>();
                    if (key.Equals("my_photo"))
                    {
                        pi.photoID = LGServerCommunication.Instance.AccountID;
                        // The player's own icon takes the hotel background's tint.
                        pi.centerSprite.color = mapHotelBackground.color;
                        PositionByCoordinates(mapHotel.transform, latitude, longitude);
                    }
                    else
                    {
                        pi.photoID = (int)photo["photo_id"];
                    }
                    pi.username = usernameText;
                    pi.country = countryText;
                    // Same mapping as PositionByCoordinates, but the icon keeps its own z.
                    longitude /= (float)Math.Sqrt(2);
                    latitude *= .83f;
                    Vector2 pos = new Vector3(longitude, latitude) * Instance.Ratio + (Vector3)Instance.mapCenter.position;
                    icon.transform.position = new Vector3(pos.x, pos.y, icon.transform.position.z);
                }
            }
        });
    }

    private IEnumerator SetMapHotel()
    {
        if (Input.location.isEnabledByUser)
        {
            Input.location.Start();

            // Polls once per frame until the service is Running or Failed.
            while (Input.location.status != LocationServiceStatus.Running)
            {
                if (Input.location.status == LocationServiceStatus.Failed)
                {
                    DefaultMapHotel();
                    break;
                }

                else
                    yield return null;
            }
            
            // After a Failed break the status is not Running, so this block is skipped.
            if (Input.location.status == LocationServiceStatus.Running)
            {
                LocationInfo coordinates = Input.location.lastData;
                locationFound = true;
                PositionByCoordinates(mapHotel.transform, coordinates);
                mapHotel.SetActive(true);
            }
            
            // Stops the service after one reading.
            Input.location.Stop();
        }
        else
        {
            DefaultMapHotel();
        }
    }

    private void DefaultMapHotel()
    {
        // With locationFound false, MapMonster starts beside its destination instead of at the
        // hotel.
        locationFound = false;
        mapHotel.SetActive(false);
        DisableLogging.Logger.LogWarning("Location could not be detected.");
    }

    // Listeners
    private void SwitchToDetective()
    {
        SwitchScene("Detective");
    }

    private void SwitchToHotel()
    {
        SwitchScene("Hotel");
    }

    private void SwitchScene(string scene)
    {
        // Find and destroy vector canvas
        Destroy(GameObject.Find("VectorCanvas"));

        // Close and clean up any open menus
        UIElement.PopToBase();

        // Broadcast exiting event
        Messenger.Broadcast("ExitingTravel");

        // Broadcast switch scene event
        Messenger.Broadcast("SwitchScene", scene);
    }
    
    private MapMonster currentMonster;
    private void SetCurrentMonster(MapMonster m)
    {
        currentMonster = m;
    }

    private void AccelerateCurrentMonster()
    {
        // Throws if no "SetCurrentMonster" message has arrived yet.
        currentMonster.TryAccelerate();
    }

    public static void PositionByCoordinates(Transform t, LocationInfo coordinates)
    {
        PositionByCoordinates(t, coordinates.latitude, coordinates.longitude);
    }

    /// <summary>
    /// Divides longitude by √2 and multiplies latitude by 0.83, scales by Ratio, then offsets from
    /// mapCenter. The position is assigned as a Vector2, so z becomes 0. For latitude 40 and
    /// longitude −74: x ≈ −52.33 × 0.115 ≈ −6.02 and y = 33.2 × 0.115 ≈ 3.82, relative to the
    /// center.
    /// </summary>
    public static void PositionByCoordinates(Transform t, float latitude, float longitude)
    {
        longitude /= (float)Math.Sqrt(2);
        latitude *= .83f;
        Vector2 position = new Vector3(longitude, latitude) * Instance.Ratio + (Vector3)Instance.mapCenter.position;
        t.position = position;
    }

    private void OnDestroy()
    {
        MapLocation.ClearCountriesFoSho();
    }
}
