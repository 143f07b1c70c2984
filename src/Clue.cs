/*
 * Holds a photo's leads. Each enable hides every lead. Each tool activation then shows only the
 * leads whose object tag equals the tool's tag and hides the rest. GetLead maps a touched collider
 * back to its lead and returns null when none matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Clue : MonoBehaviour
{
	public tk2dSprite clueMainTexture;

	public List<Clue.Lead> leadsList;

	/// <summary>
	/// Lets the handler ignore broadcasts while the object is disabled, since the listener stays
	/// registered.
	/// </summary>
	private bool toolActive;

	private void OnEnable()
	{
		Messenger.AddListener<ClueTool>("ToolActivated", new Callback<ClueTool>(this.ToolActivated));
		this.toolActive = true;
		foreach (Clue.Lead lead in this.leadsList)
		{
			lead.obj.SetActive(false);
		}
	}

	private void OnDisable()
	{
		this.toolActive = false;
	}

	private void ToolActivated(ClueTool tool)
	{
		if (!this.toolActive)
		{
			return;
		}
		foreach (Clue.Lead lead in this.leadsList)
		{
			// A null tool changes no lead's visibility.
			if (tool != null)
			{
				if (tool.tag == lead.obj.tag)
				{
					lead.obj.SetActive(true);
				}
				else
				{
					lead.obj.SetActive(false);
				}
			}
		}
	}

	public Clue.Lead GetLead(Collider2D col)
	{
		foreach (Clue.Lead lead in this.leadsList)
		{
			if (lead.obj.GetComponent<Collider2D>() == col)
			{
				return lead;
			}
		}
		return null;
	}

	public enum LeadType
	{
		Magnify,
		Clueometer,
		Robot
	}

	[Serializable]
	public class Lead
	{
		public Clue.LeadType type;

		public GameObject obj;

		public string[] excludeCountries;
	}
}
