/*
 * Bobs the object up and down by one unit in an endless yoyo tween after a half-second delay, and
 * passes its clicks and presses on to the owner object. The tween is killed when the object is
 * destroyed.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class Callout : MonoBehaviour
{
    public GameObject owner;

    Sequence seq;

    void Start()
    {
        seq = DOTween.Sequence();
        seq.SetDelay(0.5f)
            .Append(transform.DOLocalMoveY(transform.localPosition.y + 1f, 0.5f).SetEase(Ease.InCubic))
            .SetLoops(-1, LoopType.Yoyo);
    }

    void OnClick()
    {
        owner.SendMessage("OnClick");
    }

    void OnPress(bool isDown)
    {
        owner.SendMessage("OnPress", isDown);
    }

    void OnDestroy()
    {
        seq.Kill(false);
    }
}
