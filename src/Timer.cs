/*
 * Counts totalTime down each frame in a coroutine and sends OnTimerComplete with its label to
 * target when the count reaches zero, restarting if loop is set. Activate, Suspend and Reset each
 * have a plain overload and one that acts only when the given label matches.
 */
using UnityEngine;
using System.Collections;

public class Timer : MonoBehaviour {

    public GameObject target;
    public string label;
    public float totalTime;
    public bool loop;
    private bool isActive;
    private float currentTime;


    IEnumerator Running()
    {
        isActive = true;
        while (isActive)
        {
            // Any overshoot below zero is dropped when looping, since the time is reset to
            // totalTime rather than added to.
            currentTime -= Time.deltaTime;
            if (currentTime <= 0)
            {
                target.SendMessage("OnTimerComplete", label);
                if (loop)
                {
                    currentTime = totalTime;
                }
                else
                {
                    isActive = false;
                }
            }
            yield return null;
        }
    }

    private void Run()
    {
        // Started by name so that StopCoroutine with the same name can halt the earlier run first,
        // leaving at most one countdown.
        StopCoroutine("Running");
        StartCoroutine("Running");
    }

    private void ActivateTimer(string label)
    {
        if (label == this.label)
        {
            currentTime = totalTime;
            Run();
        }
    }
    private void ActivateTimer()
    {
        currentTime = totalTime;
        Run();
    }


    /// <summary>
    /// Suspending ends the coroutine at its next loop check but keeps currentTime; ActivateTimer
    /// restarts from totalTime, not from that value.
    /// </summary>
    private void SuspendTimer(string label)
    {
        if (label == this.label)
        {
            isActive = false;
        }
    }
    private void SuspendTimer()
    {
        isActive = false;
    }

    private void ResetTimer(string label)
    {
        if (label == this.label)
        {
            isActive = false;
            currentTime = totalTime;
        }
    }

    private void ResetTimer()
    {
        isActive = false;
        currentTime = totalTime;
    }




    public bool IsActive()
    {
        return isActive;
    }

    public float GetCurrentTime()
    {
        return currentTime;
    }
}
