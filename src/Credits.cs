using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Builds the credits list from a spreadsheet each time the credits open, then scrolls it up past
/// the top marker and returns to the main menu.
/// </summary>
public class Credits : MonoBehaviour
{
	public TextAsset csv;	//CSV File containing all names + headers
	public UILabel headerPrefab;	//Header prefab for categories, IE "Programmers", "Artists", "QA", etc.
	public UILabel namesPrefab;		//Names prefab
	public UITable table;			//UITable to add the above prefabs to

	public Transform top;			//Top transform
	public Transform bottom;		//Bottom transform
	public UILabel thanks;			//Our thanks to you label
	
	private Coroutine cr;
	private float scrollSpeed = 100f;	//Speed of the scroll sequence
	void Start()
	{
		Messenger.AddListener("OpenCredits", OnOpen);
	}

	void OnOpen()
	{
		// Kills the previous scroll tween (tagged with this id) so reopening mid-roll doesn't
		// leave two tweens driving the table.
		DG.Tweening.DOTween.Kill(this);
		if(cr != null)
		{
			StopCoroutine(cr);
		}
		// Rows are instantiated again on every open, so the earlier labels are removed first.
		for(int i = table.transform.childCount - 1; i >= 0; i--)
		{
			Transform child = table.transform.GetChild(i);
			child.parent = null;
			Destroy(child.gameObject);
		}
		LoadCSV();
		cr = StartCoroutine(DoScroll());
	}

	//Coroutine to play the credits.
	//Credits scroll from bottom edge of screen to top edge
	//Then fade in the thanks label
	//Then go to main menu
	IEnumerator DoScroll()
	{
		//Wait one frame for table repositioning
		yield return null;

		thanks.alpha = 0f;	//Hide "thanks for playing"

		//Start credits at the bottom edge
		table.transform.position = bottom.transform.position;	
		yield return null;
		table.Reposition();	//Everything needs a frame to refresh


		//End position starts at top
		Vector3 endPos = top.transform.localPosition;	
		// The end point is the top marker raised by the summed height of every widget plus padding
		// plus 10, so the whole list clears the top. For example, 4 labels of height 40 with
		// padding.y 5 give 4*(40+5+10) = 220.
		UIWidget[] labels = table.transform.GetComponentsInChildren<UIWidget>();
		for(int i=0; i<labels.Length; i++)
		{
			//Add the height of each item + padding to the end destination
			endPos.y += labels[i].height;	
			endPos.y += table.padding.y + 10f;
		}
		// Speed-based, so scrollSpeed is in units per second and a longer list takes
		// proportionally longer to roll.
		var scroll = DOTween.To(()=>table.transform.localPosition,(Vector3 p)=>{table.transform.localPosition = p;}, endPos, scrollSpeed).SetSpeedBased(true).SetEase(Ease.Linear).SetId(this);

		yield return scroll.WaitForCompletion();	//Wait for the credits to roll
		// This fade has no id, so the Kill on reopen does not stop it.
		DOTween.To(()=>thanks.alpha, (float a)=>{thanks.alpha = a;}, 1f, 1f);
		yield return new WaitForSeconds(3f);	//Wait a few seconds after the credits are finished rolling
		UIElement.PopToBase();	//Go to the main menu
	}

	void LoadCSV()
	{
		//Arbitrary mutable string object used for assigning names
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		//Load from packed data when the load type is Cram
		string file;
		// Under Cram loading the text comes from packed data looked up by the asset's name, not
		// from the asset's own text.
		if (GameInitialization.Instance.loadType == GameInitialization.LoadType.Server)
			file = GameInitialization.GetData(csv.name);
		else
			file = csv.text;

		//Populate a 2D list with the CSV within the TextAsset linked
		List<List<string>> data = CSVParser.Parse(file);

		//For each row, populate an element header label and a names label
		for(int lineID=1; lineID<data.Count && data[lineID].Count() > 0; lineID++)
		{
			sb.Length = 0;	//Clear string
			List<string> line = data[lineID];	//Line content
			UILabel header = Instantiate(headerPrefab) as UILabel; //Header
			UILabel names = Instantiate(namesPrefab) as UILabel;	 //Contents
			header.transform.parent = table.transform;	//Put header under the table
			header.transform.localScale = Vector3.one;	//Normalize scale
			names.transform.parent = table.transform;	//Put names under the table
			names.transform.localScale = Vector3.one;	//Normalize scale

			//Header is first element in CSV row
			header.name = header.text = line[0];

			//Assign names below the header in their own label
			for(int d=1; d<line.Count; d++)
			{	//For each cell in the row, after 0, see if there's a name and append it
				if(!string.IsNullOrEmpty(line[d]))
				{
					sb.AppendLine(line[d]);
				}
			}
			// Header and names labels are given matching names so each names label can be traced
			// to its category.
			names.name = string.Format("{0}Names", header.name);
			//assign string to the text value of our sb
			names.text = sb.ToString();
		}
		//Update table
		table.repositionNow = true;

	}
}
