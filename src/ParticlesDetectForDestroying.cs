/*
 * MonoBehaviour whose Start and Update callbacks are empty, so it adds no behaviour.
 */
using UnityEngine;

public class ParticlesDetectForDestroying : MonoBehaviour
{

	void Start()
	{
		
	}

	void Update()
	{
		
	}
}
