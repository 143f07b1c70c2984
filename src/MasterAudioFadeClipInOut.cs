/*
 * PlayMaker state action that drives the first registered playlist controller. It fades the
 * playlist out, in, or out and then requests a new clip. It asks the music system over Messenger
 * to switch to a named clip. Fade-completion callbacks start coroutines on the playlist
 * controller, which wait a delay, broadcast an optional message, send a lock or release control
 * message, and finish the action. With waitForFade off, the action finishes as soon as the fade
 * begins, while those coroutines still run.
 */
using HutongGames.PlayMaker;
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Collections;

[ActionCategory(ActionCategory.Audio)]
[Tooltip("Fade In or Out of a specific Clip over x seconds from a specified playlist")]
public class MasterAudioFadeClipInOut : FsmStateAction
{
    public enum FadeType
    {
        None,
        In,
        Out,
        InOut
    }
    [RequiredField]
    [Tooltip("Fade Clip In or Out?")]
    public FadeType type;
    [Tooltip("Fade Time")]
    public FsmFloat fadeTime;

    [Tooltip("The playlist in which the Clip you wish to fade-in belongs to. Set to None/null to use the current playlist.")]
    [RequiredField]
    public FsmString playlistName;

    [RequiredField]
    [Tooltip("The name of the Clip you wish to fade to. Set to None/null to fade nothing.")]
    public FsmString clipName;

    [RequiredField]
    [Tooltip("The duration of the fade")]
    public FsmFloat duration;
    [Tooltip("The time before the specified message is Broadcasted after Fade In/Out")]
    public FsmFloat delay;

    [Tooltip("This locks or unlocks Control of DynamicGameMusic after fade is over. Set to Released to let DGM run normally, or Locked to play specific songs without potentially having it changed")]
    [RequiredField]
    public DGMControl control;

    [Tooltip("Broadcast Message when fade is finished")]
    public FsmString message;
    public FsmBool waitForFade;
    /// <summary>
    /// Set on every OnEnter from the first PlaylistController instance; all fades, broadcasts and
    /// coroutines go through it.
    /// </summary>
    PlaylistController playlist;
    string currentPlaylistName;

    public override void OnEnter()
    {
        playlist = PlaylistController.Instances[0];
        // A null or empty name is replaced with the current playlist's name on each entry.
        currentPlaylistName = (playlistName == null || string.IsNullOrEmpty(playlistName.Value)) ? playlist.PlaylistName : playlistName.Value;
        AttemptFadeSong();
        // Otherwise finishing waits for BroadcastMessage, InOutCallback, or the None branch.
        if (!waitForFade.Value) Finish();
    }

    void AttemptFadeSong()
    {
        switch (type)
        {
            case FadeType.Out:
                // Example: duration 3 and delay 2 fade to silence over 3 seconds, and the message
                // goes out about 2 seconds after that.
                playlist.FadeToVolume(0f, duration.Value, () => { playlist.StartCoroutine(BroadcastMessage(message.Value, delay.Value)); });
                break;
            case FadeType.In:
                playlist.StopPlaylist(true);
                Messenger.Broadcast("DGMChangeSong", currentPlaylistName, clipName.Value, playlist.gameObject.transform, fadeTime.Value);
                playlist.FadeToVolume(1f, duration.Value, () => { playlist.StartCoroutine(BroadcastMessage(message.Value, delay.Value)); });
                break;
            case FadeType.InOut:
                // The clip change is requested only after the fade to 0 completes and delay has
                // passed.
                playlist.FadeToVolume(0f, duration.Value, () => { playlist.StartCoroutine(InOutCallback(message.Value, delay.Value)); });
                break;
            // None skips fading: volume jumps to full and the clip change is requested at once.
            default:
                playlist.PlaylistVolume = 1f;
                Messenger.Broadcast("DGMChangeSong", currentPlaylistName, clipName.Value, playlist.gameObject.transform, fadeTime.Value);
                Finish();
                break;
        }
    }
    /// <summary>
    /// Runs on the playlist controller, so it keeps going after the action finishes. An empty msg
    /// is skipped, but the control message is still sent.
    /// </summary>
    IEnumerator BroadcastMessage(string msg, float time)
    {
        yield return new WaitForSeconds(time);
        if (!string.IsNullOrEmpty(msg)) Messenger.Broadcast(msg);
        // Only Locked and Released send a control message.
        switch (control)
        {
            case DGMControl.Locked:
                Messenger.Broadcast("DGMLockControl", (playlist.gameObject.transform));
                break;
            case DGMControl.Released:
                Messenger.Broadcast("DGMReleaseControl", (playlist.gameObject.transform));
                break;
        }
        Finish();
    }
    IEnumerator InOutCallback(string msg, float time)
    {
        yield return new WaitForSeconds(time);
        Messenger.Broadcast("DGMChangeSong", currentPlaylistName, clipName.Value, playlist.gameObject.transform, fadeTime.Value);
        playlist.StartCoroutine(BroadcastMessage(msg, 0));
        // Finishes right after starting BroadcastMessage, without waiting for its control message.
        Finish();
    }
    public override void Reset()
    {
        // An empty playlistName falls back to the current playlist in OnEnter, and an empty
        // message is skipped in BroadcastMessage.
        playlistName = new FsmString(string.Empty);
        clipName = new FsmString(string.Empty);
        message = new FsmString(string.Empty);
        duration = new FsmFloat();
        type = FadeType.None;
    }
}
