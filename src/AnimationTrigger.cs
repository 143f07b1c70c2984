/*
 * Switches the Spine animation in response to messages. Each trigger maps a message to an
 * animation name and a loop flag, and any stop event clears the animation.
 */
using UnityEngine;

[RequireComponent(typeof(SkeletonAnimation))]
public class AnimationTrigger : MonoBehaviour
{
    [System.Serializable]
    public struct Trigger
    {
        public string message;
        public string animationName;
        public bool loop;
    }

    public string[] stopEvents;
    public Trigger[] triggers;

    SkeletonAnimation anim;

    void Start()
    {
        anim = GetComponent<SkeletonAnimation>();

        foreach (var trigger in triggers)
        {
            Messenger.AddListener(trigger.message, OnEvent);       
        }

        foreach (var @event in stopEvents)
        {
            Messenger.AddListener(@event, OnStop);
        }
    }

    /// <summary>
    /// Every trigger shares this one handler, so the message that fired is identified through
    /// Messenger.CurrentMessage; if several triggers use the same message, the last matching one
    /// wins.
    /// </summary>
    void OnEvent()
    {
        foreach (var trigger in triggers)
        {
            if (Messenger.CurrentMessage == trigger.message)
            {
                anim.loop = trigger.loop;
                anim.AnimationName = trigger.animationName;
            }
        }
    }

    void OnStop()
    {
        anim.AnimationName = null;
    }
}
