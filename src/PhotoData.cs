/// <summary>
/// A world photo: its image and the page it comes from.
/// </summary>
public class PhotoData
{
	public string standardImageURL;
	public string photoPageURL;
}
