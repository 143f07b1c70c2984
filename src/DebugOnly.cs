/*
 * After the end of the first frame, destroys the whole GameObject in non-debug builds, or only
 * this component in debug builds.
 */
using UnityEngine;
using System.Collections;

public class DebugOnly : MonoBehaviour
{
	// Use this for initialization
	IEnumerator Start ()
	{
		yield return new WaitForEndOfFrame();
		if(!Debug.isDebugBuild)
		{
			GameObject.Destroy(gameObject);
		}
		else
		{
			GameObject.Destroy(this);
		}
	}
}
