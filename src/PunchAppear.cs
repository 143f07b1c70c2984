/*
 * Pops a UI widget in with a scale tween and hides it again, opening on a configured message and
 * closing on a shared force-close message.
 */
using UnityEngine;
using DG.Tweening;

public class PunchAppear : MonoBehaviour
{
    public Ease easeType = Ease.OutElastic;
    public float time = 1f;
    public string openMessage;
    public bool sunburst;
    public Color backgroundColour;
    public bool closeImmediately;

    UIWidget widget;
    tk2dSprite sprite;

    void OnLevelWasLoaded(int level)
    {
        // Starts hidden at zero scale after each level load, so Open's tween grows it from
        // nothing.
        transform.localScale = Vector3.zero;
        gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(openMessage))
        {
            Messenger.AddListener(openMessage, Open);
            Messenger.AddListener("ForceCloseLetter", Close);
        }

        widget = GetComponent<UIWidget>();
    }

    public void Open()
    {
        if (widget)
        {
            gameObject.SetActive(true);
            transform.DOScale(Vector3.one, time).SetEase(easeType);
            widget.alpha = 0f;
            // Alpha is reset to 0 and tweened to 1 in 0.01 seconds, a near-instant fade-in.
            DOTween.To(() => widget.alpha, (float a) => widget.alpha = a, 1f, 0.01f);
        }


        if (sunburst)
        {
            Messenger.Broadcast<GameObject, Color>("ActivateSunburst", gameObject, backgroundColour);
        }
    }

    public void Close()
    {
        if (closeImmediately)
        {
            gameObject.SetActive(false);
        }
        else
        {
            if (widget)
            {
                // Shrinks with the same ease and duration, and deactivates only when the tween
                // completes.
                transform.DOScale(Vector3.zero, time).SetEase(easeType).OnComplete(() => gameObject.SetActive(false));
            }
        }
    }
}
