/*
 * Shows a short tooltip at the last touch point. It fades in over 0.25 s, stays for 1 s, fades out
 * over 0.25 s, then deactivates itself.
 */
using DG.Tweening;
using UnityEngine;

public class LockedToolTip : MonoBehaviour
{
    public UILabel label;
    public UIPanel panel;

    void PositionAtTouch()
    {
        Camera cam = UICamera.FindCameraForLayer(LayerMask.NameToLayer("UI")).cachedCamera;
        transform.position = cam.ScreenToWorldPoint(UICamera.lastTouchPosition);
    }

    void Appear()
    {
        // Running fades with this id are finished without callbacks, so an interrupted fade-in
        // never queues its own fade-out on top of the new one.
        DOTween.Complete(this, false);
        gameObject.SetActive(true);
        panel.alpha = 0;
        DOTween.To(() => panel.alpha, (a) => panel.alpha = a, 1, 0.25f)
            .SetId(this)
            .OnComplete(() =>
            {
                DOTween.To(() => panel.alpha, (a) => panel.alpha = a, 0, 0.25f)
                .SetDelay(1)
                .SetId(this)
                .OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
            });
    }

    public void Show(string text)
    {
        label.text = text;
        PositionAtTouch();
        Appear();
    }
}
