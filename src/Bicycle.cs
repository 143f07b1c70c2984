/*
 * Drives a bicycle from start to the hotel and straight on to end, throwing one item per trip on a
 * Spine animation event. The thrown item slides left and then becomes clickable with a callout.
 * The MailClick message fades the item out and broadcasts a mail or photo message, chosen by the
 * type last set through SetMailType, which also reskins both item and bicycle. Four seconds after
 * Start it asks for the photo-of-the-day check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Spine.Unity;
using Spine;

public class Bicycle : HotelVehicle
{
    public SkeletonAnimation item;
    public GameObject callout;
    private bool thrownPaper;
    private ItemType itemType;

    public enum ItemType
    {
        Mail,
        Photo
    }

    protected override void Awake()
	{
        base.Awake();
        item.gameObject.SetActive(false);
        // Lower positions get higher sorting orders so they draw in front; y = -2 gives 186.
        vehicle.GetComponent<Renderer>().sortingOrder = (int)(vehicle.transform.position.y * -93f);
        Messenger.AddListener("MailClick", CollectMail);
        Messenger.AddListener<string, ItemType>("SetMailType", SetSkin);
        
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(DelayPhotoOfTheDay());
    }

    protected override void ToHotel()
	{
        Messenger.Broadcast(type + "Appear");
        vehicle.gameObject.SetActive(false);
        vehicle.transform.position = start.position;
        vehicle.Reset();
        vehicle.state.SetAnimation(0, "riding", true);
        callout.SetActive(false);
        thrownPaper = false;
        // SetSpeedBased makes 5.0 a speed in units per second, and the bicycle stays hidden until
        // the tween begins.
        vehicle.transform.DOMove(hotel.position, 5.0f).OnStart(() =>
		{
            vehicle.gameObject.SetActive(true);  
        }).SetSpeedBased().SetEase(Ease.Linear).OnComplete(() =>
		{
			// AtHotel runs on arrival and sends the bicycle straight on, so it never stops at the
			// hotel.
			AtHotel();
            Messenger.Broadcast(type + "AtHotel");
		});
	}

    protected override void AtHotel()
	{
        // Removing before adding keeps one subscription across repeated trips; Complete fires as
        // the riding loop repeats, and thrownPaper limits the throw to one per trip.
        vehicle.state.Complete -= BobbyThrow;
        vehicle.state.Complete += BobbyThrow;
        vehicle.transform.DOMove(end.position, 5.0f).SetSpeedBased().SetEase(Ease.Linear)
            .OnComplete(VehicleEnd);
        Messenger.Broadcast(type + "LeavingHotel");
	}

    void BobbyThrow(Spine.AnimationState state, int x, int y)
    {
        if(!thrownPaper)
        {
            vehicle.state.Event -= ItemThrow;
            vehicle.state.Event += ItemThrow;
            vehicle.state.SetAnimation(0, "throwing", false);
            vehicle.state.AddAnimation(0, "riding", true, 0f);
            thrownPaper = true;
        }     
    }

    void ItemThrow(Spine.AnimationState state, int track, Spine.Event e)
    {
        if (e.Data.Name == "throw")
        {
            Messenger.Broadcast("PaperTossed");
            item.gameObject.SetActive(true);
            // The collider stays off while the item slides, so it can't be clicked until it lands
            // and the callout shows.
            item.GetComponent<Collider2D>().enabled = false;
            item.transform.position = vehicle.transform.position;
            item.state.SetAnimation(0, "throwing_item", false);
            item.state.AddAnimation(0, "idle_item", true, 0f);
            Vector3 itemLeftPos = item.transform.position;
            itemLeftPos.x -= 2.0f;
            item.transform.DOMove(itemLeftPos, 0.66f).SetEase(Ease.Linear).OnComplete(() =>
            {
                item.GetComponent<Collider2D>().enabled = true;
                callout.SetActive(true);
            });
        }
        // Detaches after the first event of any name, so each throw handles a single event.
        vehicle.state.Event -= ItemThrow;
    }

    void PlayThrowAnimation()
    {
        vehicle.state.SetAnimation(0, "throwing", true);
    }
    
    void CollectMail()
    {
        callout.SetActive(false);
        // Fade and scale-up run together for 0.5 seconds; afterwards the item is reset to full
        // alpha and setup pose and hidden for the next throw.
        DOTween.To(() => item.skeleton.A, a => item.skeleton.A = a, 0f, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
            if (itemType == ItemType.Mail)
            {
                Messenger.Broadcast("CollectMail");
            }
            else if (itemType == ItemType.Photo)
            {
                Messenger.Broadcast("OpenPhotoOfTheDay");
            }
            item.skeleton.A = 1f;
            item.state.SetAnimation(0, "throwing_item", false);
            item.skeleton.SetToSetupPose();
            item.gameObject.SetActive(false);
        });
        item.transform.DOScale(1.5f, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
            item.transform.localScale = UnityEngine.Vector3.one;
        });

    }

    void SetSkin(string skin, ItemType type)
    {
        itemType = type;
        item.gameObject.SetActive(true);
        // The item is briefly activated so its skeleton can be built if missing before the skin is
        // applied.
        if (item.skeleton == null)
        {
            item.Reset();
        }
        item.skeleton.SetSkin(skin);
        item.gameObject.SetActive(false);
        if (vehicle.skeleton == null)
        {
            vehicle.Reset();
        }
        vehicle.skeleton.SetSkin(skin);
        // Stored so a later Reset, like the one in ToHotel, keeps this skin.
        vehicle.initialSkinName = skin;
    }

    IEnumerator DelayPhotoOfTheDay()
    {
        yield return new WaitForSeconds(4.0f);
        Messenger.Broadcast("CheckPhotoOfTheDay");
    }
}
