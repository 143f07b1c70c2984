/*
 * Plays a MasterAudio sound whenever the Spine animation fires an event named "sfx", using that
 * event's string as the sound name.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(SkeletonAnimation))]
public class AnimationSfxTrigger : MonoBehaviour
{
    private SkeletonAnimation anim;

    public void Start()
    {
        anim = GetComponent<SkeletonAnimation>();
        anim.state.Event += OnEvent;
    }

    private void OnEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (e.Data.Name == "sfx")
        {
            MasterAudio.PlaySound(e.String);
        }
    }
}
