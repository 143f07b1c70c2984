/*
 * Drives background music through a MasterAudio PlaylistController, choosing day or night and
 * normal or intense playlists by mood and time of day. Other objects reach it through Messenger
 * events registered on each level load: mood changes, song requests, fades, and a lock that gives
 * one Transform exclusive control. Each song starts with a fade-in whose callback launches
 * FadeToZero, which waits out the clip, fades it, waits the playlist delay and calls PlayNext.
 * Intensity is a separate 0 to 14 counter.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DarkTonic.MasterAudio;

[RequireComponent(typeof(IntensityCalculator))]
public class DynamicMusicController : MonoBehaviour {

    public enum TimeOfDay
    {
        Day, 
        Night  
    }

    public enum MusicMood
    {
        None,
        Moderate,
        Intense,
    }

    // Playlist names
    public const string DETECTIVE_MUSIC = "Rollin at 5";
    public const string TRAVEL_MUSIC = "The Builder";
    public const string HOTEL_AWAY_MUSIC = "On the Ground";
    public const string MYSTERY_MUSIC = "Fast Talkin";
    public const string DEFAULT_PLAYLIST = "General";

    // Playlists 
    public DGMPlaylist DayHotelNormalMusic;
    public DGMPlaylist DayHotelIntenseMusic;
    public DGMPlaylist NightHotelNormalMusic;
    public DGMPlaylist NightHotelIntenseMusic;

    /// <summary>
    /// Because DGMPlaylist is a struct, this holds a copy, so index and delay changes made through
    /// it do not reach the public playlist fields.
    /// </summary>
    private DGMPlaylist currentPlayList;

    const int MAX_INTENSITY = 14;
    const float MIN_MOOD_PLAY_TIME = 35f;

    public TimeOfDay timeOfDay;
    public MusicMood mood;
    /// <summary>
    /// Starts as None, so the first SetMood call is never skipped as a repeat.
    /// </summary>
    private MusicMood oldMood;

    public DGMControl control;
    public List<ListenAndInvoke> invokeList = new List<ListenAndInvoke>();
    public List<DynamicMusicCustomEvent> customEventList = new List<DynamicMusicCustomEvent>();

    private Coroutine coroutine;
    private PlaylistController playlist;

    private Transform lockOwner;

    public int intensityLevel;
    public float currentMoodElapsedTime;

    public bool mysterMusicPlaying;
    public bool mystertyMonsterOnScreen;

    public bool inMoodForMinTime;

    public int IntensityLevel
    { get {return intensityLevel; } }

    void Awake () {

        // Uses the first PlaylistController instance, and DontDestroyOnLoad keeps this controller
        // alive across scene loads.
        playlist = PlaylistController.Instances[0];
        mood = MusicMood.Moderate;
        DontDestroyOnLoad(transform);
    }

    void OnLevelWasLoaded(int a) {
        // Listeners are registered on each level load, which also resets control to Released.
        SetUpListeners();
    }
    
    void Start () {  

        playlist.ChangePlaylist(DEFAULT_PLAYLIST, false);
        playlist.PlaylistVolume = 0;

        // Fade the General Playlist in to end the intro
        playlist.FadeToVolume(1, .01f);

        PersistentAudioSettings.RestoreMasterSettings();
    }
        
    string GetNormalMusic()
    {
        currentPlayList = SelectPlaylist();

        return currentPlayList.GetRandomSong();
    }

    void SetUpListeners()
    {
        #region Music Controller Listeners

        Messenger.AddListener<Transform>("DGMLockControl", LockControl);
        Messenger.AddListener<Transform>("DGMReleaseControl", ReleaseControl);
        Messenger.AddListener("IncrementIntensity", IncrementIntensity);

        Messenger.AddListener<string, string, Transform, float>("DGMChangeSong", ExternalSongChange);
        Messenger.AddListener<float, float, Action>("DGFadeVolume", FadeMusic);
        Messenger.AddListener<string>("GetNormalMusic", GetNormalMusic);
        Messenger.AddListener("DGMStartMusic", StartMusic);
        Messenger.AddListener<MusicMood>("GetMood", GetMood);
        Messenger.AddListener<MusicMood>("SetMood", ChangeMood);

        #endregion

        for (int x = 0; x < invokeList.Count; x++)
        {
            Messenger.AddListener(invokeList[x].messageName, HandleListenAndInvokeMessageReceived);
        }

        control = DGMControl.Released;
    }
   
    void FadeMusic(float volume, float duration, Action callback = null)
    {
        playlist.FadeToVolume(volume, duration, callback);
    }

    public void IncrementIntensity()
    {
        // Intensity stays within 0 to MAX_INTENSITY, and CoolDown holds the lower bound.
        if (intensityLevel < MAX_INTENSITY)
        {
            intensityLevel++;
        }
    }

    void CoolDown()
    {
        if (intensityLevel > 0)
        {
            intensityLevel--;
        }
    }

    MusicMood GetMood()
    {
        return mood;
    }

    void HandleListenAndInvokeMessageReceived()
    {
        for (int x = 0; x < invokeList.Count; x++)
        {
            if (invokeList[x].messageName.Equals(Messenger.CurrentMessage))
            {
                IncrementIntensity();
                // The bump is temporary because CoolDown undoes it after bonusDuration seconds. At
                // 14 the increment does nothing but the cooldown still runs, which leaves 13.
                Invoke("CoolDown", invokeList[x].bonusDuration);

                break;
            }
        }       
    }

   void Update ()
   {
        // Counts time toward the minimum mood period, and once 35 seconds pass the flag is set and
        // counting stops.
        if (inMoodForMinTime == false)
        {
            currentMoodElapsedTime += Time.deltaTime;
            if (currentMoodElapsedTime >= MIN_MOOD_PLAY_TIME)
            {
                inMoodForMinTime = true;
            }
        }

   }

    void ChangeMood(MusicMood mood)
    {
        // Nothing changes while control is locked or when the last accepted mood is requested
        // again.
        if (control == DGMControl.Locked)
        {
            return;
        }
         
        if (oldMood == mood)
        {
            return;
        }
                             
        this.mood = mood;
        oldMood = mood;

        currentPlayList = SelectPlaylist();

        string nextSong = currentPlayList.PlayNext();

        // Broadcasts the requested mood's name plus Mode, for example IntenseMode. A None request
        // still broadcasts NoneMode, though SelectPlaylist has stored Moderate.
        Messenger.Broadcast(string.Format("{0}Mode", mood.ToString()));
           
        // Calls ChangeSong directly with a 10 second fade, so the track starts even if its name
        // matches the current clip.
        ChangeSong(DEFAULT_PLAYLIST, nextSong, 10);
    }

    void StartMusic()
    {
        currentPlayList = SelectPlaylist();
        string song = string.Empty;

        song = currentPlayList.GetRandomSong();   
        AttemptChangeSong(DEFAULT_PLAYLIST, song, 5 );    
    }

    void PlayNext()
    {
        string song = string.Empty;
        song = currentPlayList.PlayNext();                                
        AttemptChangeSong(DEFAULT_PLAYLIST, song, 5 );    
    }

    DGMPlaylist SelectPlaylist()
    {
        // Only Intense is kept, and None or Moderate both become Moderate. SUNRISE and MIDDAY
        // count as day, every other DayCycle state counts as night, and timeOfDay is updated to
        // match.
        bool intense = (mood == MusicMood.Intense);

        mood = intense ? MusicMood.Intense : MusicMood.Moderate;

        bool isDay = DayCycle.State == DayCycle.TimeOfDay.MIDDAY || DayCycle.State == DayCycle.TimeOfDay.SUNRISE;

        if (isDay)
        {
            timeOfDay = TimeOfDay.Day;
            
            if (intense == false)
            {
                return DayHotelNormalMusic;
            }
            else 
            { 
                return DayHotelIntenseMusic;
            }
            
        }
        else
        {	
			timeOfDay = TimeOfDay.Night;

            if (intense == false)
            {
                return NightHotelNormalMusic;
            }
            else
            {
                return NightHotelIntenseMusic;
            }           
        } 
    }

    void ReleaseControl(Transform t)
    {
        if (CheckOwner(t))
        {
            lockOwner = null;
            control = DGMControl.Released;
        }
    }

    bool CheckOwner(Transform other)
    {
        if (lockOwner == other)
        {
            return true;
        }
        else return false;
    }

    void LockControl(Transform t)
    {
        // if nobody owns the control, LOCK

        if (lockOwner == null && t != null)
        {
            lockOwner = t;
            control = DGMControl.Locked;
        }
    }
   
    void AttemptChangeSong(string plName, string song, float fadeTime = 0)
    {
        // Do nothing right now for locked
        if (control == DGMControl.Locked)
        {
            return;
        }

        if (!string.Equals(playlist.CurrentPlaylist.playlistName, plName))
        {
            playlist.ChangePlaylist(plName);
        }
        
        if (playlist.CurrentPlaylistClip != null)
        {
            // Names are compared trimmed and upper-cased, so "Song " matches "SONG" and the
            // playing clip is left alone.
            string name = playlist.CurrentPlaylistClip.name.Trim().ToUpper();
            string clean = song.Trim().ToUpper();
            var stringsEqual = string.Equals(name, clean);

            if (stringsEqual == false)
            {
                ChangeSong(plName, song, fadeTime);
            }          
        }
        else
        {
            // With no clip playing, volume is set to zero so the following fade starts from
            // silence.
            playlist.PlaylistVolume = 0;
            ChangeSong(plName, song, fadeTime);
        }      
    }

    void ExternalSongChange(string plName, string song, Transform t, float fadeTime = 0)
    {
        // When locked, only the lock owner may change the song. When released, any caller may.
        if (control == DGMControl.Locked)
        {
            if (CheckOwner(t) == false)
            {
                return;
            }
        }

        playlist.PlaylistVolume = 0;

        if (coroutine != null)
        {
            // Stopping the pending FadeToZero keeps the rotation from fading out or replacing this
            // looped track.
            StopCoroutine(coroutine);
        }

        playlist.TriggerPlaylistClip(song);
        playlist.CurrentPlaylistSource.loop = true;     

        playlist.FadeToVolume(1, fadeTime);
    }

    void ChangeSong(string plName, string song, float fadeTime = 0)
    {
        playlist.TriggerPlaylistClip(song);
        playlist.CurrentPlaylistSource.loop = false;
        // With looping and auto advance off, the end of this track is handled by FadeToZero, which
        // starts in the fade-in callback below.
        playlist.isAutoAdvance = false;

        playlist.FadeToVolume(1, fadeTime, () => {

            // A pending FadeToZero is stopped only when a clip is current, and then a new one is
            // started for this track.
            if (playlist.CurrentPlaylistClip != null && coroutine != null)
            {
                StopCoroutine(coroutine);                    
            }

            coroutine = StartCoroutine(FadeToZero(5));
        });
    }

    IEnumerator FadeToZero(float fadeTime)
    {        
        yield return new WaitForEndOfFrame();
        float time = 0;

        if (playlist.CurrentPlaylistClip != null)
        {
            // The wait lets the fade-out end with the clip: a 180 second clip with fadeTime 5
            // waits 175 seconds. Without a clip it waits 5.
            time = playlist.CurrentPlaylistClip.length - fadeTime;
        }
        else
        {
            time = 5;
        }

        yield return new WaitForSeconds(time);
        playlist.FadeToVolume(0, fadeTime);
        Debug.Log(string.Format("Next Song in: {0}", currentPlayList.DelayBetweenSongs));
        yield return new WaitForSeconds(currentPlayList.DelayBetweenSongs);

        // PlayNext goes through AttemptChangeSong, whose fade-in callback starts the next
        // FadeToZero and closes the loop.
        PlayNext();
    }
}
