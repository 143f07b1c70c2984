/*
 * Plays the particle effect on request, either at a screen position turned into world space
 * through the assigned camera or at the world origin.
 */
using UnityEngine;

public class CoinBurst : BaseParticleEffect 
{
    public Camera camera;

    void Start()
    {
        Messenger.AddListener<Vector3>("CoinBurst", Burst);
        Messenger.AddListener("CoinBurstCenter", BurstCenter);
    }

    void Burst(Vector3 screenPos)
    {
        transform.position = camera.ScreenToWorldPoint(screenPos);
        Play();
    }

    void BurstCenter()
    {
        transform.position = Vector3.zero;
        Play();
    }
}
