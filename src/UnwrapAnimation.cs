/*
 * Plays the Spine unwrap effect when a room is revealed. The BeginUnwrapAnimation message passes
 * in the room and the foreground animation name; the room's collider is turned off, the camera
 * zooms out, and the hotel enters the FusingRooms state. Spine events then drive the room:
 * "disappear" hides it, and "appear" shows it again as complete, plays build_explode and opens the
 * new-room info. Closing that info runs Skip, which resets both animations, hides this object and
 * floats the room's XP. The animation's own completion only returns the hotel to Idle.
 */
using UnityEngine;

public class UnwrapAnimation : MonoBehaviour {

    public SkeletonAnimation foregroundAnim;
    public SkeletonAnimation backgroundAnim;
    public SkeletonAnimation radialGlow;

    private BuildableRoom currentRoom;

	private Renderer fgRenderer;
	private Renderer bgRenderer;

	/// <summary>
	/// The renderers are cached before the object deactivates itself; it stays hidden until
	/// BeginAnimations activates it.
	/// </summary>
	void Start()
    {
        Messenger.AddListener<BuildableRoom, string>("BeginUnwrapAnimation", BeginAnimations);
        Messenger.AddListener("ClosedNewRoomInfo", Skip);
		
		fgRenderer = foregroundAnim.GetComponent<Renderer>();
		bgRenderer = backgroundAnim.GetComponent<Renderer>();
		
        gameObject.SetActive(false);
    }

    void BeginAnimations(BuildableRoom room, string animation)
    {
		// Disable radialGlow until appear
		radialGlow.gameObject.SetActive(false);
		
        // Dezoom camera
        Messenger.Broadcast("SetCameraZoom", 0.6f, 0.5f);

        currentRoom = room;
		// Disable the room's collider while the animation is playing
        currentRoom.GetComponent<BoxCollider2D>().enabled = false;
        gameObject.SetActive(true);

        foregroundAnim.AnimationName = animation;
        backgroundAnim.AnimationName = "glow";

        foregroundAnim.Reset();
        backgroundAnim.Reset();

        // Only the foreground animation's events and completion are listened to; the background
        // glow drives nothing here.
        foregroundAnim.state.Event += OnEvent;
        foregroundAnim.state.Complete += OnComplete;

        float scale = 1f;
        transform.position = Utils.GetScreenWorldCenter();
        transform.localScale = new Vector3(scale, scale, 0);
		
		fgRenderer.sortingLayerName = "UnwrappingFG";
        bgRenderer.sortingLayerName = "UnwrappingBG";
		bgRenderer.sortingOrder = 1;

        Messenger.Broadcast("StartUnwrapAnimation");
        Messenger.Broadcast<HotelState>("SetCurrentState", HotelState.FusingRooms);
    }
	
    void OnEvent(Spine.AnimationState state, int track, Spine.Event e)
    {
        if (e.Data.Name == "appear") {
            Appear();
        }
        else if (e.Data.Name == "disappear") {
            currentRoom.gameObject.SetActive(false);
        }
    }

    void Appear()
    {
        currentRoom.gameObject.SetActive(true);
        currentRoom.buildState = BuildState.COMPLETE;

        currentRoom.SetAnimation("build_explode");

        Messenger.Broadcast("UnwrapRoom");
		radialGlow.gameObject.SetActive(true);

        Messenger.Broadcast("OpenNewRoomInfo");
        Messenger.Broadcast("SetNewRoomInfo", currentRoom as HotelRoom);
    }

    void OnComplete(Spine.AnimationState state, int track, int loop)
    {
        Complete();
    }

    void Skip()
    {
        // The message name is built from the room's template, so a template of Spa broadcasts
        // SpaRoomInfoClosed.
        Messenger.Broadcast(string.Format("{0}RoomInfoClosed", currentRoom.roomData.template));
        Messenger.Broadcast("SetCurrentState", HotelState.Idle);

        foregroundAnim.Reset();
        backgroundAnim.Reset();
        Messenger.Broadcast("TappedUnwrappedRoom");

        gameObject.SetActive(false);

        int xp = currentRoom.roomData.xp;

        // The XP float appears only when xp is positive.
        if (xp > 0)
            Messenger.Broadcast("SpawnFloatToUI", FloatToUI.Type.XP, xp, "level_star", currentRoom.gameObject);
    }
	
	void Complete()
    {
		Messenger.Broadcast("SetCurrentState", HotelState.Idle);
	}

}
