/*
 * Each LateUpdate, pulls the particles of a playing system toward this transform once each has
 * lived longer than delay seconds, and kills those within killRadius.
 */
using UnityEngine;

public class ParticleAttractor : MonoBehaviour
{
    public ParticleSystem system;
    public float force;
    public float delay = 1f;
    public float killRadius = 0.1f;
    /// <summary>
    /// Only the first 1000 live particles are read and written back each frame.
    /// </summary>
    ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];
    // Update is called once per frame
    void LateUpdate ()
    {
        if (system.isPlaying)
        {
            int count = system.GetParticles(particles);
            for (int i = 0; i < count; i++)
            {
                Vector3 diff = transform.position - particles[i].position;
                if (diff.magnitude < killRadius)
                {
                    particles[i].lifetime = 0;
                }
                else if (particles[i].startLifetime - particles[i].lifetime > delay)
                {
                    // Pull scales with distance squared: at 2 units with force 1, velocity grows
                    // by 4 units per second.
                    particles[i].velocity += (diff * force) * diff.magnitude * Time.deltaTime;
                    particles[i].position = Vector3.Lerp(particles[i].position, transform.position, Time.deltaTime * particles[i].velocity.magnitude * 2);
                }
            }
            system.SetParticles(particles, count);
        }
	}
}
