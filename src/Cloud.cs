/*
 * Half-fades a cloud sprite while any non-cloud trigger collider overlaps it, and restores full
 * opacity once none remain. The enter and exit callbacks keep a list of overlapping colliders. A
 * check that repeats every two seconds drops destroyed entries, so a removed collider cannot keep
 * the cloud faded.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

public class Cloud : MonoBehaviour
{
	private const float fadeTime = 0.15f;
	
	public tk2dBaseSprite sprite;
	
	//Array of touching colliders
	private List<Collider2D> touching;

	private void Awake()
	{
		touching = new List<Collider2D>();
	}

	private void OnTriggerEnter2D(Collider2D col)
	{
		if(col.CompareTag("Cloud"))
			return;

		if(!touching.Contains(col))
			touching.Add(col);

		DOTween.Kill(sprite);
		DOTween.ToAlpha(()=>sprite.color, (Color c)=>sprite.color = c, 0.5f, fadeTime).SetId(sprite);
	}

	private void Start()
	{
		//To remove bugs when islands are destroyed
		InvokeRepeating("UpdateCollisions",2,2);
	}

	private void UpdateCollisions()
	{
		// The loop walks backwards so RemoveAt never shifts entries it has not checked yet; a
		// destroyed collider tests false.
		for(var i = touching.Count; i > 0;i --)
		{
			if(!touching[i-1])
				touching.RemoveAt(i-1);
		}

		if(touching.Count == 0)
		{
			//Fade in cloud a bit
			DOTween.Kill(sprite);
			
			DOTween.ToAlpha(()=>sprite.color, (Color c)=>sprite.color = c, 1f, fadeTime).SetId(sprite);
		}
	}

	private void OnTriggerExit2D(Collider2D col)
	{
		if(col.CompareTag("Cloud"))
			return;

		if(touching.Contains(col))
			touching.Remove(col);

		if(touching.Count == 0)
		{
			DOTween.Kill(sprite);

			DOTween.ToAlpha(()=>sprite.color, (Color c)=>sprite.color = c, 1f, fadeTime).SetId(sprite);
		}
	}
}
