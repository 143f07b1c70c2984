/*
 * Watches a particle system each frame, broadcasting one message when its particle count rises and
 * another once per start of playback.
 */
using UnityEngine;

public class MessageOnParticle : MonoBehaviour 
{
	public ParticleSystem pSystem;
	public string particleBirthMessage;
	public string systemStartMessage;

	private int particleCount;

	private bool started;
	
	void OnEnable()
	{
		particleCount = 0;
		started = false;
	}

	void Update()
	{
		if(pSystem.isPlaying && pSystem.time > 0)
		{
			// Fires at most once per frame however many particles appeared, and not when the count
			// falls.
			if(particleCount < pSystem.particleCount)
			{
				if(!string.IsNullOrEmpty(particleBirthMessage))
					Messenger.Broadcast(particleBirthMessage);
			}

			particleCount = pSystem.particleCount;

			// started resets whenever the system stops or is at time 0, so the start message
			// repeats on the next play.
			if(!started)
			{
				started = true;
				if(!string.IsNullOrEmpty(systemStartMessage))
					Messenger.Broadcast(systemStartMessage);
			}
		}
		else
			started = false;
	}
}
