/*
 * Moves a bucket back and forth between start and end at a fixed speed and runs callback when a
 * ball enters. On capture the motion stops and the arrow for the current direction is shown. When
 * any collider leaves the trigger, oscillation restarts from where the bucket stopped.
 */
using System.Collections;
using Beebyte.Obfuscator;
using DG.Tweening;
using UnityEngine;

namespace Plinko
{	
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class Bucket : MonoBehaviour
	{
		public float speed;
		public Vector3 end;
		public System.Action callback;
		public Vector3 start;
		
		public GameObject leftArrow;
		public GameObject rightArrow;
		
		private Tweener tween;
		private Coroutine moveRoutine;
		private int direction = 1;
		private bool captured = false;
		private Vector3 ogLeftPosition;
		private Vector3 ogRightPosition;
		
		private void Start()
		{
			// start is taken from the scene position at Start, replacing any serialized value.
			start = transform.position;
			ogLeftPosition = leftArrow.transform.localPosition;
			ogRightPosition = rightArrow.transform.localPosition;
		}
		
		private void OnEnable()
		{
			Oscillate();
		}
		
		public void Oscillate()
		{
			leftArrow.SetActive(false);
			rightArrow.SetActive(false);

			// Stopping the previous routine and tween leaves only one mover running.
			if(moveRoutine != null)
			{
				StopCoroutine(moveRoutine);
			}
			if(tween != null)
			{
				tween.Kill();
			}
			
			moveRoutine = StartCoroutine(Move());
		}
		
		private void OnTriggerEnter2D(Collider2D other)
		{
			if(!captured && other.CompareTag("Ball"))
			{
				callback();
				tween.Kill();
				StopCoroutine(moveRoutine);
				
				captured = true;
				
				leftArrow.transform.localPosition = ogLeftPosition;
				rightArrow.transform.localPosition = ogRightPosition;
				
				// direction 1 means heading toward end, which shows the right arrow; otherwise the
				// left arrow shows.
				rightArrow.SetActive(direction == 1);
				leftArrow.SetActive(direction != 1);
			}
		}
		
		private void OnTriggerExit2D(Collider2D other)
		{
			// Any collider leaving clears captured, not only a ball.
			captured = false;
			Oscillate();
		}
		
		private IEnumerator Move()
		{
			while(true)
			{
				tween = transform.DOMove(direction == 1 ? end : start, speed).SetSpeedBased();
				yield return tween.WaitForCompletion();
				// Flips after each leg finishes, so 1 heads toward end and -1 back toward start.
				direction *= -1;
			}
		}
	}
}
