/*
 * A Spine-animated gift box that holds one RewardCard and one Drop.Item prize. Set attaches the
 * card and resets the box to idle with its collider off. AnimateRoulette cycles skins and lands on
 * the box's own rarity skin before enabling clicks. OnClick broadcasts SelectCriticGift, and
 * OpenBox is then told whether this box was chosen. That choice, stored in wasPicked, decides both
 * the animation and whether ShowCard adds the prize to the player's stock.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class CriticGiftBox : MonoBehaviour {
    /// <summary>
    /// Shuffled in place by AnimateRoulette, so the order differs per call; skin must match one of
    /// these names for the roulette to land on it.
    /// </summary>
    private string[] skins = new string[] { "common", "deluxe", "rare", "legendary" };
    public SkeletonAnimation animation;
    public Transform cardBone;
    private bool wasPicked;

    private RewardCard rewardCard;
    private Drop.Item dropItem;

    private UIWidget cardWidget;
    private BoxCollider collider;
    private string skin;

    void Awake() {
        collider = GetComponent<BoxCollider>();
    }

    public bool HasRewardCard {
        get {
            return rewardCard != null;
        }
    }

    /// <summary>
    /// Must run before the other overload can be used, since that overload dereferences rewardCard.
    /// </summary>
    public void Set(RewardCard card, string _rarity, Drop.Item prize) {
        rewardCard = card;
        card.transform.parent = cardBone;
        card.transform.localPosition = Vector3.one;
        cardWidget = rewardCard.GetComponent<UIWidget>();
        Set(_rarity, prize);
    }

    public void Set(string _rarity, Drop.Item prize) {
        // "basic" maps to the "common" skin; other rarities are used as the skin name directly.
        skin = (_rarity == "basic") ? "common" : _rarity;
        rewardCard.transform.localScale = Vector3.one;
        dropItem = prize;
        animation.state.SetAnimation(0, "gift_idle", true);
        // Every box shows the common skin until AnimateRoulette reveals its real one.
        animation.initialSkinName = "common";
        animation.skeleton.A = 1f;
        animation.Reset();
        rewardCard.gameObject.SetActive(false);
        collider.enabled = false;
    }

    void OnClick() {
        Messenger.Broadcast("SelectCriticGift", this);
    }

    public void OpenBox(bool chosen) {
        // Stored before ShowCard runs, because ShowCard grants the prize only when wasPicked is
        // true.
        wasPicked = chosen;
        collider.enabled = false;
        animation.Reset();

        if(wasPicked) {
            // The chosen box plays "tap" and then loops "card_idle"; its card appears from
            // BoxEvent when the "appear" Spine event fires.
            animation.state.SetAnimation(0, "tap", false);
            animation.state.AddAnimation(0, "card_idle", true, 0);
            animation.state.Event += new Spine.AnimationState.EventDelegate(BoxEvent);
        }
        // An unchosen box reveals its card at once without granting it. The skeleton fades over
        // 1.5 s and the card fades in over 1 s, both after 0.5 s. The card then shrinks to zero
        // over 1 s and the box deactivates.
        if(!wasPicked) {
            ShowCard(dropItem);
            transform.DOScale(90f, 0.75f).SetEase(Ease.OutQuad);
            DOTween.To(() => animation.skeleton.A, (a) => { animation.skeleton.A = a; }, 0, 1.5f).SetDelay(0.5f);
            cardWidget.alpha = 0;
            DOTween.To(() => cardWidget.alpha, (a) => { cardWidget.alpha = a; }, 1f, 1f).SetDelay(0.5f).OnComplete(() => { 
                rewardCard.transform.DOScale(0f, 1f).SetEase(Ease.InQuad).OnComplete(() => {
                    gameObject.SetActive(false);
                });
            });
        }
        else {
            cardWidget.alpha = 1;
            transform.DOScale(110f, 0.75f).SetEase(Ease.OutElastic);
        }
    }
    
    /// <summary>
    /// parameters[0] is the base amount and parameters[1] a rarity, meal category or resource id.
    /// Currency, meal, paint and resource amounts are scaled by CalculateReward; furniture uses
    /// parameters[0] unscaled.
    /// </summary>
    public void ShowCard(Drop.Item drop) {
        BaseData data = null;
        string id = string.Empty;
        string amount = string.Empty;
        int max = 1;
        if(drop.type == RewardType.Furniture) {
            FurnitureData furnitureData = null;
            int level = Messenger.Request<int>("Get_Level");
            max = int.Parse(drop.parameters[0]);
            // Legendary draws from furniture in the mythical theme of every case where IsSet is
            // true; with none, it falls back to deluxe furniture unlocked at or below the player's
            // level.
            if (drop.parameters[1] == "legendary") {
                List<FurnitureData> candidates = new List<FurnitureData>();
                foreach (CaseData c in DatabaseAsset<CaseData>.Where((c) => { return c.IsSet; })) {
                    candidates.AddRange(DatabaseAsset<FurnitureData>.Where((f) => { return f.theme == c.mythicalTheme; }).ToList());
                }
                if (candidates.Any())
                {
                    furnitureData = Utils.GetRandom(candidates);
                }
                else {                 
                    furnitureData = Utils.GetRandom(DatabaseAsset<FurnitureData>.Where((f) => { return f.rarity == "deluxe" && !(f.LevelUnlocked > level); }).ToList());
                }
            }
            else {
                List<FurnitureData> candidates = DatabaseAsset<FurnitureData>.Where((f) => { return f.rarity == drop.parameters[1] && f.LevelUnlocked <= level && !DatabaseAsset<ThemeData>.Get(f.theme).temp; }).ToList();
                // If nothing of this rarity is unlocked yet, the level limit is dropped and any
                // non-temporary furniture of that rarity qualifies.
                if(!candidates.Any()) {
                    candidates = DatabaseAsset<FurnitureData>.Where((f) => { return f.rarity == drop.parameters[1] && !DatabaseAsset<ThemeData>.Get(f.theme).temp; }).ToList();
                }
                furnitureData = Utils.GetRandom(candidates);
            }
            if(wasPicked) {  
                furnitureData.ModifyQuantity(max);
            }
            data = furnitureData;
        } else if(drop.type == RewardType.ThirdCurrency) {
            id = "thirdCurrency";
            max = GeneralUtils.CalculateReward("CriticGiftThird", int.Parse(drop.parameters[0]));
            amount = max.ToString();
            if(wasPicked) {
                Messenger.Broadcast<int>("Mod_ThirdCurrency", max);
            }
        } else if(drop.type == RewardType.Premium) {
            id = "hardCurrency";
            max = GeneralUtils.CalculateReward("CriticGiftHard", int.Parse(drop.parameters[0]));
            amount = max.ToString();
            if(wasPicked) {
                Messenger.Broadcast<int>("Mod_HardCurrency", max);
            }
        } else if(drop.type == RewardType.Meal) {
            MealData food = Utils.GetRandom(DatabaseAsset<MealData>.Where((m) => { return m.category == drop.parameters[1]; }).ToList());
            max = GeneralUtils.CalculateReward("CriticGiftMeal", int.Parse(drop.parameters[0]));
            if(wasPicked) {
                food.ModifyQuantity(max);
            }
            data = food;
        } else if(drop.type == RewardType.Paint) {
            PaintColourData paint = DatabaseAsset<PaintColourData>.GetRandom();
            max = GeneralUtils.CalculateReward("CriticGiftPaint", int.Parse(drop.parameters[0]));
            if(wasPicked) {
                paint.ModifyQuantity(max);
            }
            data = paint;
        } else if(drop.type == RewardType.Resource) {
            id = drop.parameters[1];
            AmenityResourceData am = DatabaseAsset<AmenityResourceData>.Get(drop.parameters[1]);
            max = GeneralUtils.CalculateReward("CriticGiftSoap", int.Parse(drop.parameters[0]));
            amount = max.ToString();
            if(wasPicked) {
                am.ModifyQuantity(max);
            }
        }

        // Items backed by a data asset show that asset; currencies and resources get a generic
        // Reward built from id and amount.
        if(data != null)
            rewardCard.Set(data, max);
        else
            rewardCard.Set(new Reward(id, amount), max);

        rewardCard.gameObject.SetActive(true);
    }

    void BoxEvent(Spine.AnimationState state, int trackIndex, Spine.Event e) {
        // Only the "appear" event is handled. A chosen box slides to x = 0 over 2.5 s after a 0.5
        // s delay, then announces CriticRewardCardAppeared.
        if(e.Data.Name == "appear") {
            ShowCard(dropItem);
            cardWidget.SetDirty();
            if(!wasPicked) {
                rewardCard.transform.DOScale(0f, 1.5f).SetDelay(0.25f).SetEase(Ease.InQuad).OnComplete(() => {
                    gameObject.SetActive(false);
                });
            }
            else {
                transform.DOLocalMoveX(0, 2.5f).SetDelay(0.5f).SetEase(Ease.InOutQuad).OnComplete(() => {
                    Messenger.Broadcast("CriticRewardCardAppeared");
                });
            }
        }
    }

    public void AnimateRoulette(float delay) {
        int end = 0;
        Utils.Shuffle(skins);
        for(int i = 0; i < skins.Length; i++) {
            if(skins[i] == skin) {
                end = i;
            }
        }

        collider.enabled = false;
        // Tweens the index from end to end + 20 and shows skins[end % 4] on each update. Because
        // 20 is a multiple of 4, it stops on the box's own skin: "rare" at index 2 runs 2 to 22,
        // and 22 % 4 is 2. Clicks are enabled only on completion.
        DOTween.To(() => end, (c) => { end = c; }, (20 + end), 6f).SetDelay(delay).SetEase(Ease.OutCirc)
            .OnUpdate(() => { animation.initialSkinName = skins[end % skins.Length]; animation.Reset(); })
            .OnComplete(() => { collider.enabled = true; });
    }

    public void FadeIn() {
        // Starts fully transparent and fades the skeleton in over one second.
        animation.skeleton.A = 0;
        DOTween.To(() => animation.skeleton.A, (a) => { animation.skeleton.A = a; }, 1f, 1f);
    }
}
