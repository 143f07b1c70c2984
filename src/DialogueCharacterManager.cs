/*
 * Gives the dialogue lock to one owner at a time, with requests and releases sent over Messenger.
 * If the lock is free, it is taken at once and the caller's callback runs immediately. While the
 * lock is held, callbacks are queued instead.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class DialogueCharacterManager : MonoBehaviour
{
    MonoBehaviour lockOwner;
    bool locked = false;

    EventDelegate.Callback cb;

    void Awake()
    {
        Messenger.AddListener<bool, MonoBehaviour ,EventDelegate.Callback>("LockDialogueManager", TryLock);
        Messenger.MarkAsPermanent("LockDialogueManager");
        Messenger.AddListener<MonoBehaviour>("UnLockDialogueManager", ReleaseLock);
        Messenger.MarkAsPermanent("UnLockDialogueManager");
    }
	
    bool TryLock(MonoBehaviour owner, EventDelegate.Callback call)
    {
        if (lockOwner == null)
        {
            lockOwner = owner;
            locked = true;

            if(call != null)
                call();

            return true;
        }
        else
        {
            // A queued callback does not take the lock, and this returns false even when the
            // current owner asks again.
            cb += call;
            return false; 
        }
    }

    void ReleaseLock(MonoBehaviour owner)
    {
        // Releases from anyone but the owner are ignored. On release, all queued callbacks run
        // together with the lock already free, and then the queue is cleared.
        if(lockOwner == owner)
        {
            lockOwner = null;
            locked = false;
            if (cb != null)
            {
                cb();
            }
            cb = null;
        }
    }

}
