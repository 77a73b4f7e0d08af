
/*
 * Restores health and mana to units of its own team while they stay in its trigger, and only for
 * objects owned by this client.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class ReSpawnHealer : MonoBehaviour
{
	public bool IsSentinel;
	
	private Dictionary<Collider, float> _lastRegenForCollider = new Dictionary<Collider, float>();

	private void OnTriggerStay(Collider collider)
	{
		var view = collider.transform.GetComponentInParent<PhotonView>();
		if (!view.isMine)
		{
			return;
		}
		
		if (!_lastRegenForCollider.ContainsKey(collider))
		{
			// Backdating by 0.01 lets the first stay heal immediately.
			_lastRegenForCollider.Add(collider, Time.time - 0.01f);
		}

		if (Time.time >= _lastRegenForCollider[collider] + 0.01)
		{
			var characteristics = collider.gameObject.GetComponent<PlayerCharacteristics>();
			
			if (characteristics.IsSentinel != IsSentinel)
				return;

			if (characteristics.Model.HealthCurrent < characteristics.Model.HealthMax)
			{
				// Each tick adds 0.05% of maximum health and 0.06% of maximum mana: HealthMax 1000
				// gives 0.5.
				characteristics.Model.HealthCurrent += characteristics.Model.HealthMax * 0.0005;
			}

			if (characteristics.Model.ManaCurrent < characteristics.Model.ManaMax)
			{
				characteristics.Model.ManaCurrent += characteristics.Model.ManaMax * 0.0006;
			}
			_lastRegenForCollider[collider] = Time.time;
		}
	}

}
