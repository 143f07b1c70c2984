using System;
using UnityEngine;

/// <summary>
/// Used to create the "newspaper" that displays the consume monster and the satisfied monster on the checkout screen
/// </summary>
[Serializable]
public class NewspaperData : BaseData
{
	/// <summary>
	/// Headline text block
	/// </summary>
	public string headline;
	/// <summary>
	/// Each text block has its own size and a flag saying whether the monster's name is inserted
	/// into its text.
	/// </summary>
	public float headlineSize;
	public bool headlineUsesName;

	/// <summary>
	/// Subheadline text block
	/// </summary>
	public string subheadline;
	public float subheadlineSize;
	public bool subheadlineUsesName;

	/// <summary>
	/// Main title text block
	/// </summary>
	public string mainTitle;
	public float mainTitleSize;
	public bool mainTitleUsesName;

	/// <summary>
	/// Main article text block
	/// </summary>
	public string mainArticle;
	public float mainArticleSize;
	public bool mainArticleUsesName;

	/// <summary>
	/// Caption text block
	/// </summary>
	public string caption;
	public float captionSize;
	public bool captionUsesName;

	/// <summary>
	/// Whether to capture the "picture" monster and use that as image
	/// </summary>
	public bool captureImage;

	/// <summary>
	/// Only used if captureImage is false
	/// Filename to the image used
	/// </summary>
	public string image;
	/// <summary>
	/// Used together with captureImage to choose what is captured for the picture.
	/// </summary>
	public string captureTarget;
}

/// <summary>
/// Database of data for Newspaper UI element
/// </summary>
public class NewspaperAsset : DatabaseAsset<NewspaperData>
{
	public override NewspaperData DefaultEntry ()
	{
		return new NewspaperData();
	}
}
