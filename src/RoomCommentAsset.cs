/// <summary>
/// Database asset of room comment entries; DefaultEntry supplies a blank RoomCommentData for new
/// rows.
/// </summary>
public class RoomCommentAsset : DatabaseAsset<RoomCommentData>
{
	public override RoomCommentData DefaultEntry()
	{
		return new RoomCommentData();
	}
}
