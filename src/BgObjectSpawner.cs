/*
 * Keeps recycled prefab copies drifting across a rectangle of half-size spawnArea centred here.
 * Start places minSpawn copies. After that, CheckSpawn re-invokes itself at random intervals and
 * adds one copy whenever there are fewer than maxSpawn children. Each copy moves to the opposite
 * edge while its tk2d sprites fade in and then out.
 */
using UnityEngine;
using DG.Tweening;

public class BgObjectSpawner : MonoBehaviour
{
	public Vector2 spawnArea;
	public Transform prefab;
	public float spawnTimeLow;
	public float spawnTimeHigh;

	public int minSpawn;
	public int maxSpawn;

	public float minSpeed;
	public float maxSpeed;

	public float fadeInDuration;

	protected bool isAnimation;

	protected virtual void Start()
	{
		isAnimation = prefab.GetComponentInChildren<SkeletonAnimation>() != null;
		for(var i = 0; i < minSpawn;i ++)
		{
			SpawnRandom();
		}
		RollSpawn();
	}

	protected virtual void CheckSpawn()
	{
		if(transform.childCount < maxSpawn)
			SpawnRandom();

		RollSpawn();
	}

	protected virtual void RollSpawn()
	{
		Invoke("CheckSpawn",Random.Range(spawnTimeLow,spawnTimeHigh));
	}

	protected virtual Transform SpawnRandom()
	{
		var pos = new Vector2(Random.Range(-spawnArea.x,spawnArea.x),Random.Range(-spawnArea.y,spawnArea.y));
		return Spawn(pos);
	}

	protected virtual Transform Spawn(Vector3 pos)
	{
		var go = prefab.Spawn();
		go.parent = transform;
		go.localPosition = pos;

		var left = pos.x < 0;
		var opposite = left ? Vector3.right : Vector3.left;
		// A copy left of centre heads for the right edge, and any other copy heads for the left
		// edge. For example, spawnArea.x 5 and pos.x -2 give target x 5.
		var target = new Vector3(opposite.x * spawnArea.x, pos.y, pos.z);
		var speed = Random.Range(minSpeed,maxSpeed);

		// SetSpeedBased makes the last argument units per second, so Duration(true) below returns
		// the travel time.
		var tween = DOTween.To(()=>go.transform.localPosition,(Vector3 p)=>go.transform.localPosition =p,target,speed).SetId(go).SetSpeedBased().OnComplete(delegate
		                                                                                                                                            {
			go.Recycle();
		});

		//Fade them all with the body
		var sprites = go.GetComponentsInChildren<tk2dBaseSprite>();
		foreach(var spr in sprites)
		{
			var sprite = spr;

			DOTween.Kill(sprite);
			DOTween.ToAlpha(()=>sprite.color, (Color c)=>sprite.color = c, 1f, fadeInDuration).SetId(sprite).OnComplete(delegate
			                                                                                                           {
				DOTween.Kill(sprite);

				// The delay lines the fade-out up with arrival. A 10 s trip with a 1 s fade gives
				// a fade-in at 0–1 s, then an 8 s delay, then a fade-out at 9–10 s.
				DOTween.ToAlpha(()=>sprite.color, (Color c)=>sprite.color = c, 0f, fadeInDuration).SetDelay(tween.Duration(true) - fadeInDuration * 2).SetId(sprite);

			});
		}

		return go;
	}

	protected virtual void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireCube(transform.position,spawnArea * 2);
	}
}
