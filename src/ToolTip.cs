/*
 * Shows a bubble tooltip beside a target on SetToolTip. Set reparents the bubble to the target,
 * turns on the pointer for the requested side and offsets by half the bubble plus half the
 * target's collider. It then keeps the bubble off the left screen edge and scales it up with a
 * tween. The bubble hides after 2.5 s or on any press elsewhere, shrinking, then detaching and
 * deactivating. The object survives scene loads and its listener is marked permanent.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using Vectrosity;

public class ToolTip : MonoBehaviour
{
    private const float BUBBLE_BLOOP_TIME = 0.15f;
    private const float SHOW_TIME = 2.5f;
    private const int TITLE_ONLY_HEIGHT = 50;
    /// <summary>
    /// Background heights for a title alone and for a title with a description.
    /// </summary>
    private const int DEAFULT_HEIGHT = 95;

    public ColorizedLabel title;
    public ColorizedLabel desc;
    public UISprite bg;
    private Coroutine co;

    public GameObject[] pointers;

    private Vector3 bottomArrowDefaultPos;
    private Transform lastTarget;

    private float offset = 25;

    void Awake()
    {
        Messenger.AddListener<ToolTipInfo>("SetToolTip", Set);
        Messenger.MarkAsPermanent("SetToolTip");

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // pointers[2] is the arrow KeepOnScreen shifts; its start position is saved so each Set
        // can restore it.
        bottomArrowDefaultPos = pointers[2].transform.localPosition;
        // Detached until a target is set, so it follows no scene object in between.
        transform.parent = null;
    }

    public void Set(ToolTipInfo info)
    {
        // A repeat request for the target already shown is ignored; Hide clears lastTarget so that
        // target can show a tooltip again.
        if (lastTarget != info.target)
        {
            lastTarget = info.target;
            transform.parent = info.target;

            title.text = info.title;
            desc.text = info.desc;

            BoxCollider collider = info.target.gameObject.GetComponent<BoxCollider>();

            transform.localScale = Vector3.zero;
            gameObject.SetActive(true);

            // Restarts the auto-hide timer for the new target.
            if (co != null)
                StopAllCoroutines();
            co = StartCoroutine(ShowTime());

            for (int i = 0; i < pointers.Length; i++)
            {
                // The pointer index equals the Side enum value, so pointers must be ordered like
                // that enum.
                if (i == (int)info.side)
                    pointers[i].SetActive(true);
                else 
                    pointers[i].SetActive(false);
            }

            switch (info.side)
            {
                case ToolTipInfo.Side.Bottom:
                    // The offset is half the bubble plus half the target collider, with collider x
                    // used for vertical sides and collider y for horizontal sides.
                    transform.localPosition = new Vector3(0, -(bg.height / 2 + collider.size.x / 2), 0);
                    break;
                case ToolTipInfo.Side.Left:
                    transform.localPosition = new Vector3(-(bg.width / 2 + collider.size.y / 2), 0, 0);
                    break;
                case ToolTipInfo.Side.Top:
                    transform.localPosition = new Vector3(0, bg.height / 2 + collider.size.x / 2, 0);
                    break;
                case ToolTipInfo.Side.Right:
                    transform.localPosition = new Vector3(bg.width / 2 + collider.size.y / 2, 0, 0);
                    break;
            }

            bg.height = string.IsNullOrEmpty(info.desc) ? TITLE_ONLY_HEIGHT : DEAFULT_HEIGHT;
            
            pointers[2].transform.localPosition = bottomArrowDefaultPos;

            KeepOnScreen();
            
            Show();
        }
    }

    public void Show()
    {
        // Listens to every UI press until Hide unsubscribes.
        UICamera.onPress += Hide;

        // Killing tweens with this id first stops a running shrink from completing and
        // deactivating the bubble.
        DOTween.Kill(this);
        DOTween.To(
            () => transform.localScale, 
            x => transform.localScale = x,
            Vector3.one,
            BUBBLE_BLOOP_TIME)
            .SetId(this);
        Messenger.Broadcast("ShowToolTipSFX");
    }

    public void Hide(GameObject other, bool b)
    {
        // Presses on the tooltip itself do not close it.
        if (other != gameObject)
            Hide();
    }

    public void Hide()
    {
        UICamera.onPress -= Hide;

        DOTween.Kill(this);
        DOTween.To(
            () => transform.localScale, 
            x => transform.localScale = x,
            Vector3.zero,
            BUBBLE_BLOOP_TIME)
             .SetId(this)
             .OnComplete(() => { Kill(); });
        lastTarget = null;
        Messenger.Broadcast("HideToolTipSFX");
    }

    private void Kill()
    {
        // Called only when the shrink tween completes, so the bubble stays visible while
        // shrinking.
        transform.parent = null;
        gameObject.SetActive(false);
    }

    private IEnumerator ShowTime()
    {
        yield return new WaitForSeconds(SHOW_TIME);
        Hide();
    }

    private void KeepOnScreen()
    {
        // Reparenting keeps the world position but puts localPosition in UI-root units, comparable
        // with manualWidth.
        transform.parent = bg.root.transform;
        float left = transform.localPosition.x - bg.width / 2f;
        float edge = -(bg.root.manualWidth / 2f);

        // Only the left edge is corrected: centered at x -500 with width 200 and manualWidth 1000,
        // left is -600 against edge -500, so the bubble moves right 100 and the arrow moves left
        // 100 to stay over the target.
        if (left < edge)
        {
            Vector3 dist = new Vector3(edge - left, 0);
            GameObject arrow = pointers[2];
            transform.localPosition += dist;
            arrow.transform.localPosition = arrow.transform.localPosition - dist;
        }
    }
}
