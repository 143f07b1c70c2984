using UnityEngine;
using TMPro;

/// <summary>
/// Attached to the outside of a hotel and holds the name of the current hotel
/// It can receive player clicks and open the lobby menu
/// </summary>
public class HotelSign : MonoBehaviour
{
	bool hasSign;

	/// <summary>
	/// The 3D text package displaying the name of the hotel
	/// </summary>
	public TextMeshPro textMesh;
	public Transform flagAnchor;

    public GameObject poofGrid;
    public SkeletonAnimation[] poofs;

    void Start()
    {
        string name = Messenger.Request<string>("Get_HotelName");
        textMesh.text = name;
        Messenger.AddListener<string>("Set_HotelName", SetHotelName);
        // Two message names set the name; both are unsubscribed in OnDestroy.
        Messenger.AddListener<string>("SetHotelName", SetHotelName);
        Messenger.AddListener("ActivateSign", ActivateSign);
        // hasSign starts true only at home with a flag saved.
        if (HotelManager.isHome && !string.IsNullOrEmpty(Messenger.Request<string>("Get_Flag")))
        {
            hasSign = true;
        }
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<string>("Set_HotelName", SetHotelName);
        Messenger.RemoveListener<string>("SetHotelName", SetHotelName);
        Messenger.RemoveListener("ActivateSign", ActivateSign);
    }

    void SetHotelName(string hotelName)
    {
        textMesh.text = hotelName;
        if (!hasSign)
        {
            hasSign = true;
        }
        ActivateSign();
    }

    void ActivateSign()
    {
        poofGrid.SetActive(true);
        foreach (var p in poofs)
        {
            p.Reset();
            p.state.SetAnimation(0, "animation", false);
        }
        Invoke("DeactivatePoof", 1.5f);
    }

    void DeactivatePoof()
    {
        poofGrid.SetActive(false);
    }

	// Click receiver
	void OnPress(bool down)
	{
		// A press counts as a click only when released without a drag since the last press; the
		// drag flag is cleared on every press event.
		if (!down && !dragged)
		{
			Messenger.Broadcast("OpenLobby");
		}
		dragged = false;
	}

	bool dragged;
	tk2dSprite flag;

	void OnDragStart()
	{
		dragged = true;
	}
}
