/*
 * Press feedback for map objects with MaintainSize. The sizing is paused while the object is held,
 * then refreshed once the inherited press sequence completes.
 */
using UnityEngine;
using DG.Tweening;

public class MapBloopOnPress : BloopOnPress
{
    MaintainSize maintainSize;

    void Awake()
    {
        maintainSize = GetComponent<MaintainSize>();
    }

    protected override void OnPress(bool isDown)
    {
        if (maintainSize != null)
        {
            maintainSize.enabled = !isDown;
            // Recorded before the base press runs, so startScale is the scale MaintainSize left.
            startScale = transform.localScale;
        }
        base.OnPress(isDown);

        sequence.OnComplete(() =>
        {
            if (maintainSize != null)
            {
                maintainSize.Refresh();
            }
        });
    }
}
