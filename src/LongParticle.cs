/*
 * Plays a particle burst once per IsTurnedOn request, aiming the emitter at TargetTransform each
 * frame and killing particles that reach it. When the system stops after playing, IsTurnedOn is
 * cleared.
 */
using UnityEngine;

public class LongParticle : MonoBehaviour
{
	public bool IsTurnedOn;

	public ParticleSystem ParticleSystemObject;

	public Transform TargetTransform;

	public ParticleSystem.Particle[] ParticlesArray;

	private bool _isStarted;

	void Start()
	{
		ParticleSystemObject.Stop();
	}

	void LateUpdate()
	{
		if (IsTurnedOn)
		{
			if (ParticleSystemObject.isStopped && !_isStarted)
			{
				ParticleSystemObject.Play();
				_isStarted = true;
			}
			else if(ParticleSystemObject.isStopped && _isStarted)
			{
				IsTurnedOn = false;
				_isStarted = false;
			}

			// The buffer only grows, so GetParticles can always fill up to maxParticles.
			if (ParticlesArray == null || ParticlesArray.Length < ParticleSystemObject.main.maxParticles)
			{
				ParticlesArray = new ParticleSystem.Particle[ParticleSystemObject.main.maxParticles];
			}

			var numParticlesAlive = ParticleSystemObject.GetParticles(ParticlesArray);

			int i = 0;

			transform.LookAt(TargetTransform);

			for (; i < numParticlesAlive; i++)
			{
				if (Calc.GetSqrDistLinear(TargetTransform.position,
					ParticlesArray[i].position) < 1)
				{
					// A zero lifetime removes the particle once SetParticles writes the array
					// back.
					ParticlesArray[i].remainingLifetime = 0;
				}
			}

			ParticleSystemObject.SetParticles(ParticlesArray, numParticlesAlive);
		}
	}
}
