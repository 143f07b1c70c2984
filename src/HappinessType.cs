/// <summary>
/// RoomService 0, Amenity 1, Clean 2; Total is 3, the count before it.
/// </summary>
public enum HappinessType
{
	RoomService,
	Amenity,
	Clean,
	Total
}
