using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Чекает area около себя, и даёт опыт игрокам, которые попали в эту область.
/// </summary>
public class ExpGenerator : MonoBehaviour
{
	/// <summary>
	/// Маска для поиска.
	/// </summary>
	public LayerMask TargetMask;
	
	public PlayerCharacteristics Characteristics;

	public GameObject Killer;
	
	private bool _isStarted;
	private float _timerSet;
	/// <summary>
	/// Сколько выбьется опыта.
	/// </summary>
	private double _calculatedExp;

	private List<GameObject> _receivers = new List<GameObject>();
	
	/// <summary>
	/// Gives experience to living enemy heroes and bots within 25 m of this object, with the amount
	/// based on how many there are and on this unit's level.
	/// </summary>
	public void GiveEveryHeroExp(double exp)
	{
		// Занятие area - чекаем сферу 25 метров в радиусе.
		var cols = Physics.OverlapSphere(transform.position, 25.0f, TargetMask);
		_receivers.Clear();
		
		foreach (var targetCollider in cols)
		{
			var tmpPlayerCharacteristics = targetCollider.gameObject.GetComponentInParent<PlayerCharacteristics>();
			
			// Если объект не имеет характеристик, скорей всего эти обвесла не айдишные. 
			// Снаряды например.
			if (tmpPlayerCharacteristics == null)
				continue;
			
			// Союзникам и обычным крипам опыт не даётся.
			if (tmpPlayerCharacteristics.IsSentinel == Characteristics.IsSentinel || 
			    (tmpPlayerCharacteristics.IsCreep && !tmpPlayerCharacteristics.IsBot))
				continue;

			var tmpController = tmpPlayerCharacteristics.GetComponent<Controller>();
			if (tmpController.IsDie)
				continue;

			// One hero can have several colliders, so each hero is added only once, by the object
			// that holds its characteristics (the one a killer is known by).
			if (!_receivers.Contains(tmpPlayerCharacteristics.gameObject))
			{
				_receivers.Add(tmpPlayerCharacteristics.gameObject);
			}
		}

		double defaultExp = 0;

		// Example: for level 3 and two receivers, each receiver gets 45.
		if (_receivers.Count == 1) defaultExp = 20 * Characteristics.Model.Level;
		else if (_receivers.Count == 2) defaultExp = 15 * Characteristics.Model.Level;
		else if (_receivers.Count == 3) defaultExp = 10 * Characteristics.Model.Level;
		else if (_receivers.Count == 4) defaultExp = 7 * Characteristics.Model.Level;
		else if (_receivers.Count >= 5) defaultExp = 5 * Characteristics.Model.Level;

		// The exp parameter is used only when nobody is in range or the level is 0.
		if (defaultExp == 0)
		{
			defaultExp = exp / (_receivers.Count + 1);
		}

		foreach (var receiver in _receivers)
		{
			// The killer is left out of this shared experience.
			if ((Killer != null && receiver != Killer) || Killer == null)
			{
				receiver.GetComponentInParent<PhotonView>().RPC("SetExp", PhotonTargets.AllBuffered, System.Convert.ToInt32(defaultExp));
			}
		}
	}
}
