/*
 * Drives the full-screen guestbook splash: it fills a card and favourite-things list from one
 * monster's progress, gates the next button, and runs the VIP level-up sequence, all triggered
 * through Messenger messages registered in Awake. The card is created lazily under cardBone and
 * shared with other code through the "GetGuestbookSplashCard" request. Set must run before
 * "StartVIPLevelUp", because AnimateLevelUp reads the stored progress to find the VIP levels and
 * the tips. The sequence flashes the card and header white, broadcasts "DoVIPLevelUp", reveals a
 * tip panel that counts up to the new tip, then pops the UI to base and reopens the guestbook.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class GuestbookSplash : MonoBehaviour
{
    public SkeletonAnimation box;
    public UIGrid favoriteThings;
    public Collider nextButton;
    public Transform cardBone;
    public GuestbookCard cardPrefab;
    public UILabel header;
    public UILabel favouriteLabel;
    public UILabel tipAmount;
    public UILabel tipAdded;
    public ParticleSystem sparkleBurst;
    public ParticleSystem sparkleCover;
    public GuestbookCard card;
    private Guestbook guestbook;
    private VipLevel prevLevel;
    private VipLevel vipLevel;
    private Guestbook.Progress progress;

    public float startPitch = 1.0f;
    public float pitchStep = 0.1f;
    public Ease rollEase = Ease.OutExpo;
    public float rollDuration = 3.0f;
    
    public GuestbookCard Card
    {
        get
        {
            if (card == null)
            {
                // The card is built on first access and parented under cardBone with an identity
                // local transform, then moved to cardBone's layer so it draws with the splash.
                card = Instantiate(cardPrefab) as GuestbookCard;
                card.transform.parent = cardBone;
                card.transform.localScale = Vector3.one;
                card.transform.localPosition = Vector3.zero;
                NGUITools.SetLayer(card.gameObject, cardBone.gameObject.layer);
            }

            return card;
        }
    }

    void Awake()
    {
        Messenger.AddListener<Guestbook.Progress>("SetGuestbookSplash", Set);
        Messenger.AddListener("OpenGuestbookSplash", OnOpen);
        Messenger.AddListener("TokenCollectComplete", OnComplete);
        Messenger.AddListener<GuestbookCard>("GetGuestbookSplashCard", GetCard);
        Messenger.AddListener("StartVIPLevelUp", StartLevelUp);
        Messenger.MarkAsPermanent("OpenGuestbookSplash");
        Messenger.MarkAsPermanent("TokenCollectComplete");
        Messenger.MarkAsPermanent("SetGuestbookSplash");
        Messenger.MarkAsPermanent("GetGuestbookSplashCard");
        Messenger.MarkAsPermanent("StartVIPLevelUp");
    }

    void OnOpen()
    {
        // The next button stays disabled until "TokenCollectComplete" re-enables it in OnComplete;
        // the box renderer and time scale undo what AnimateLevelUp turns off.
        nextButton.enabled = false;
        box.GetComponent<Renderer>().enabled = true;
        box.timeScale = 1f;
    }

    void OnComplete()
    {
        nextButton.enabled = true;
    }

    GuestbookCard GetCard()
    {
        return Card;
    }

    public void Set(Guestbook.Progress _progress)
    {
        Card.Set(_progress.monster.name, _progress);
        
        // For the "buddy" key, the requirements on the passed progress object are replaced by
        // those in the VipData for its vipKey before the favourite things are shown, so
        // ShowFavoriteThings sees the replaced list.
        if (_progress.monster.key == "buddy")
        {
            VipData data = DatabaseAsset<VipData>.Get(_progress.monster.vipKey);
            _progress.Requirements = data.requirements;
        }

        VipInfo.ShowFavoriteThings(favoriteThings, _progress);
        ActivateLabels();
        header.text = Utils.Localize("VipUnlocked");
        progress = _progress;
        // The tip panel stays hidden until AnimateLevelUp turns it on.
        tipAmount.transform.parent.gameObject.SetActive(false);
    }

    void ActivateLabels(bool on = true)
    {
        favoriteThings.gameObject.SetActive(on);
        header.gameObject.SetActive(on);
        favouriteLabel.gameObject.SetActive(on);
    }

    public void Next()
    {
        // Pops one UI layer.
        UIElement.PopLayer();
    }

    void StartLevelUp()
    {
        StartCoroutine(AnimateLevelUp());
    }

    IEnumerator AnimateLevelUp()
    {
        if (guestbook == null)
            guestbook = Messenger.Request<Guestbook>("GetGuestbook");

        // prevLevel is the level one index below the level for the current check-ins, or the same
        // level at index 0, which gives a tipIncrease of 0. For example, tips of 100 and 150 show
        // "100" with "+ 50".
        vipLevel = guestbook.vipLevels.GetLevelForCheckins(progress.checkIns);
        prevLevel = (vipLevel.index > 0) ? guestbook.vipLevels.levels[vipLevel.index - 1] : vipLevel;
        int level = Messenger.Request<int>("Get_Level");
        int currentTip = prevLevel.GetTipForPlayerLevel(level);
        int nextTip = vipLevel.GetTipForPlayerLevel(level);
        int tipIncrease = nextTip - currentTip;

        tipAmount.transform.parent.gameObject.SetActive(true);
        tipAmount.text = currentTip.ToString("n0");
        tipAdded.text = string.Format("+ {0}", tipIncrease.ToString("n0"));
        
        // Zero scale keeps the panel invisible while it is active, until the scale-in further
        // down.
        tipAmount.transform.parent.localScale = Vector3.zero;
        ActivateLabels(false);
        box.GetComponent<Renderer>().enabled = false;
        box.Reset();

        box.timeScale = 0f;
        Card.StopCanLevelAnimation();
        Card.glow.gameObject.SetActive(true);
        Card.whiteFill.gameObject.SetActive(true);
        Card.glow.alpha = 0f;
        Card.whiteFill.alpha = 0f;
        Card.transform.localScale = Vector3.one;
        sparkleCover.Stop();
        header.gameObject.SetActive(true);
        // This shows the card's level before "DoVIPLevelUp" is broadcast; the header is set again
        // after it.
        header.text = string.Format("Level {0}", Card.GetLevel());
        header.transform.localScale = Vector3.one;

        yield return new WaitForSeconds(0.25f);

        // The rarity is capitalised into the sound name, so "rare" becomes
        // "sfx_VipLevelUpFullscreenRare"; rarity must be non-empty for the index to work.
        Messenger.Broadcast(string.Format("sfx_VipLevelUpFullscreen{0}{1}", progress.monster.rarity.ToUpper()[0], progress.monster.rarity.Substring(1)));
        DOTween.To(() => Card.glow.alpha, (a) => Card.glow.alpha = a, 1f, 1f).SetEase(Ease.InQuad);
        DOTween.To(() => Card.whiteFill.alpha, (a) => Card.whiteFill.alpha = a, 1f, 1f).SetEase(Ease.InQuad);
        DOTween.To(() => header.color, (c) => header.color = c, Color.white, 1f).SetEase(Ease.InQuad);
        DOTween.To(() => header.effectColor, (c) => header.effectColor = c, Color.white, 1f).SetEase(Ease.InQuad);
        // Only the card's scale tween is awaited, because every tween here lasts 1 second and they
        // all end together.
        Tweener t = Card.transform.DOScale(1.3f, 1f).SetEase(Ease.InQuad);
        header.transform.DOScale(1.3f, 1f).SetEase(Ease.InQuad);
        yield return t.WaitForCompletion();

        // The level-up is broadcast at full whiteout and given one frame before the card snaps
        // back from 1.3 to 1 scale.
        Messenger.Broadcast("DoVIPLevelUp");
        yield return null;

        Tweener tw = Card.transform.DOScale(1f, 0.1f).SetEase(Ease.OutQuad);
        header.transform.DOScale(1f, 0.1f).SetEase(Ease.OutQuad);
        DOTween.To(() => Card.glow.alpha, (a) => Card.glow.alpha = a, 0f, 0.1f).SetEase(Ease.InQuad);
        DOTween.To(() => Card.whiteFill.alpha, (a) => Card.whiteFill.alpha = a, 0f, 0.1f).SetEase(Ease.InQuad);
        DOTween.To(() => header.color, (c) => header.color = c, ColourPalette.yellowTextFill, 0.1f).SetEase(Ease.InQuad);
        DOTween.To(() => header.effectColor, (c) => header.effectColor = c, ColourPalette.navyBlue, 0.1f).SetEase(Ease.InQuad);
        sparkleBurst.Play();
        sparkleCover.Play();
        yield return tw.WaitForCompletion();

        Card.ShowAnimation();
        yield return null;
        Card.monsterSprite.gameObject.SetActive(false);

        // The glow pulses between its current alpha and 0.3 with no end, because the loop count is
        // -1.
        DOTween.To(() => Card.glow.alpha, (a) => Card.glow.alpha = a, 0.3f, 1f).SetEase(Ease.InQuad).SetLoops(-1, LoopType.Yoyo);
        header.text = string.Format("Level {0}", Card.GetLevel());
        header.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);

        tipAmount.transform.parent.localScale = Vector3.one * 0.6f;
        Tweener u = tipAmount.transform.parent.DOScale(1f, 0.5f).SetEase(Ease.OutElastic);
        Messenger.Broadcast("sfx_VipLevelUpTipAppear");
        yield return u.WaitForCompletion();

        yield return new WaitForSeconds(0.5f);

        // The lambda captures pitch, so each audible tick raises it; with startPitch 1 and
        // pitchStep 0.1 the third tick plays at 1.2.
        float pitch = startPitch;
        // The sound plays only when the formatted number changes, so the tick count follows the
        // distinct values shown rather than the frame count.
        DOTween.To(() => currentTip, (i) => currentTip = i, nextTip, rollDuration).SetEase(rollEase).OnUpdate(() =>
        {
            if (tipAmount.text != currentTip.ToString("n0"))
            {
                tipAmount.text = currentTip.ToString("n0");
                DarkTonic.MasterAudio.MasterAudio.PlaySound("sfx_VipLevelUpTipRoll", 0.8f, pitch, 0f);
                pitch += pitchStep;
            }
        });
        // The added amount counts down with the same ease and duration as the total counts up, so
        // the two displayed numbers always add up to about nextTip, apart from integer rounding.
        Tweener v = DOTween.To(() => tipIncrease, (i) => tipIncrease = i, 0, rollDuration).SetEase(rollEase).OnUpdate(() =>
         {
             tipAdded.text = string.Format("+ {0}", tipIncrease.ToString("n0"));
         }).OnComplete(() =>
         {
             tipAdded.text = string.Empty;
             Messenger.Broadcast("sfx_VipLevelUpTipFinal");
             tipAmount.transform.parent.localScale = Vector3.one * 0.6f;
             // This final bounce is reassigned to u but is not awaited; the wait below covers it.
             u = tipAmount.transform.parent.DOScale(1f, 0.4f).SetEase(Ease.OutElastic);
         });

        yield return v.WaitForCompletion();
        yield return new WaitForSeconds(2f);

        // The "OpenGuestbook" broadcast is handled by GuestbookWindow.OpenHome and
        // GuestbookTab.Refresh.
        UIElement.PopToBase();
        Messenger.Broadcast("OpenGuestbook");
        Messenger.Broadcast("FinishVIPLevelUpAnimation");
    }
}
