/*
 * Listens for two configurable messages that switch the attached particle system's emission on or
 * off. Activating while it is already emitting fires one extra particle instead.
 */
using UnityEngine;

public class ActivateParticles : MonoBehaviour
{
	public string activateMessage;
	public string deactivateMessage;

	protected ParticleSystem particles;

	void Start()
	{ 
		Messenger.AddListener(activateMessage, Activate);
		Messenger.AddListener(deactivateMessage, Deactivate);
		particles = GetComponent<ParticleSystem>();
		particles.enableEmission = false;
	}

	protected virtual void Activate()
	{
		if (!particles.enableEmission)
		{
			particles.enableEmission = true;
		}
		else
		{ 
			particles.Emit(1);
		}
	}

	void Deactivate()
	{ 
		particles.enableEmission = false;
	}
}
