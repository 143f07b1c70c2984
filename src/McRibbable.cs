/*
 * Snaps the object exactly to its TweenPosition end once the slide finishes: to from after a
 * reverse play, to to after a forward one. After a forward slide with fixMcRib set, it also marks
 * all child widgets and panels dirty.
 */
using UnityEngine;

[RequireComponent(typeof(TweenPosition))]
public class McRibbable : MonoBehaviour
{
    protected TweenPosition tween;
    public bool fixMcRib = true;

    protected virtual void Awake()
    {
        tween = GetComponent<TweenPosition>();
        tween.SetOnFinished(SlideFinished);
    }

    protected virtual void RepositionFromTween()
    {
        transform.localPosition = tween.from;
    }

    private void RepositionToTween()
    {
        transform.localPosition = tween.to;
    }

    void SlideFinished()
    {
        if (tween.direction == AnimationOrTween.Direction.Reverse)
        {
            RepositionFromTween();
        }
        else
        {
            RepositionToTween();
            if (fixMcRib)
            {
                // Called by method name after 0.1 s, so renaming MurderTheMcRib silently stops the
                // call.
                Invoke("MurderTheMcRib", 0.1f);
            }
        }
    }

    protected void MurderTheMcRib()
    {
        UIWidget[] children = GetComponentsInChildren<UIWidget>();
        foreach (var v in children)
        {
            v.SetDirty();
        }

        UIPanel[] panels = GetComponentsInChildren<UIPanel>();
        foreach (var v in panels)
        {
            v.SetDirty();
        }
    }
}
