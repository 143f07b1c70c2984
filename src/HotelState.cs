/// <summary>
/// Twelve distinct states numbered from 0; Normal, UIEnabled, Default, Hotel, MainScreen, Init and
/// GridPan all equal Idle.
/// </summary>
public enum HotelState
{
	Idle,
	BuildingFacades,
	RoomSelected,
	FusingRooms,
	MovingRoom,
	Feeding,
	Painting,
	Decorating,
	Cleaning,
	OtherRoom,
	BuildingRooms,
	CheckInMonster,
	Normal = Idle,
	UIEnabled = Idle,
	Default = Idle,
	Hotel = Idle,
	MainScreen = Idle,
	Init = Idle,
	GridPan = Idle
}
