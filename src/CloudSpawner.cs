/*
 * Spawns clouds the same way as its base class. It then tints some of them grey, zeroes their
 * alpha for the base fade-in, and scales them randomly.
 */
using UnityEngine;
using DG.Tweening;

public class CloudSpawner : BgObjectSpawner
{
	public float maxGreyValue;
	public float minScale = 1f;
	public float maxScale = 1f;
	public float thunderCloudChance = 0.25f;

	protected override Transform Spawn(Vector3 pos)
	{
		var tr = base.Spawn(pos);

		//Check greyness of cloud
		var col = Color.white;
		var cloud = tr.GetComponent<Cloud>();
		if(Random.Range(0f,1f) < thunderCloudChance)
		{
			// maxGreyValue is a percentage: a value of 40 darkens each colour channel by up to
			// 0.4.
			var grey = Random.Range(0f,maxGreyValue/100f);

			col.r -= grey;
			col.g -= grey;
			col.b -= grey;
		}
		else
		{
			col = Color.white;
		}
		col.a = 0;
		cloud.sprite.color = col;

		var scale = Random.Range(minScale, maxScale);
		tr.localScale = new Vector3(tr.localScale.x * scale, tr.localScale.y * scale);

		return tr;
	}
}
