/*
 * Starts a looping sound, then each frame scales its volume by the camera's height above this
 * object: full up to minDistance, silent from maxDistance.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class BeachAmbience : MonoBehaviour
{
	public string soundName = "beach ambient loop";
	public Transform cam;
	public float maxDistance = 15;
	public float minDistance;

	private PlaySoundResult result;
	private float yPos;
	private float range;

    // Use this for initialization
    void Start ()
	{
		result = MasterAudio.PlaySound(soundName);
		yPos = transform.position.y;
		range = maxDistance - minDistance;
    }
	
	// Update is called once per frame
	void Update ()
    {
		float diff = cam.position.y - yPos;
		// With min 0 and max 15, a camera 6 units above gives 0.4, so 0.6 of master volume.
		float clamped = (diff - minDistance) / range;
		float percent = Mathf.Clamp01(1 - clamped);
        if (result != null)
        {
            result.ActingVariation.AdjustVolume(percent  * MasterAudio.MasterVolumeLevel);

		}
		else
        {
			result = MasterAudio.PlaySound(soundName);
		}
	}
}
