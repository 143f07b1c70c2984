/*
 * Points an indicator toward another object tagged RobotClue. A search coroutine polls each frame
 * until it finds one and marks it with a blip. A pointing coroutine then tracks that object until
 * it is destroyed, and the search starts again.
 */
using UnityEngine;
using System.Collections;

public class RobotTool : ClueTool
{
    public Transform directionIndicator;
    public Transform leadBlip;
    public GameObject full;

    Transform target;
    Coroutine coroutine;

    void OnEnable()
    {
        StartCoroutine(SearchForTarget());
    }

    void OnDisable()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }

        // The blip was moved under this tool's parent, so disabling this object would not hide it.
        leadBlip.gameObject.SetActive(false);
    }

    IEnumerator SearchForTarget()
    {
        target = null;
        directionIndicator.rotation = Quaternion.identity;
        while(target == null)
        {
            GameObject[] gos = GameObject.FindGameObjectsWithTag("RobotClue");

            for (int i = 0; i < gos.Length; i++)
            {
                // Skips this object in case it carries the tag too.
                if (gos[i] != gameObject)
                {
                    target = gos[i].transform;
                    leadBlip.parent = transform.parent;
                    leadBlip.position = target.position;
                    leadBlip.gameObject.SetActive(true);
                    break;
                }
            }
            yield return null;
        }

        coroutine = StartCoroutine(Point());
    }

    IEnumerator Point()
    {
        while (target != null)
        {
            Vector3 diff = directionIndicator.position - target.position;
            diff.Normalize();
            float rot_z = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
            // With the target straight below, diff is (0,1), the angle is 90 and the rotation 0;
            // the indicator's local up lies along the direction from target to indicator.
            directionIndicator.rotation = Quaternion.Euler(0f, 0f, rot_z - 90);

            
            Vector2 pos = full.transform.position;
            Vector2 targetPos = target.position;
            // The Vector2 conversion drops z, so only distance in the x-y plane decides whether
            // full is shown.
            float mag = (pos - targetPos).magnitude;

            if (mag <= 0.1f)
            {
                full.gameObject.SetActive(true);
            }
            else
            {
                full.gameObject.SetActive(false);
            }
            yield return null;
        }

        // The target is gone, so the search starts again for the next one.
        StartCoroutine(SearchForTarget());
    }


}
