
/*
 * Carries the dragon skill's hit volume. Once DragonSlave assigns itself through DragonScript, a
 * coroutine slides this object forward while widening its capsule, and each enemy it touches takes
 * damage once. At the end the volume is reset and its parent hidden. Damage and RPCs come only
 * from the owning client.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

/// <summary>
/// Дракон.
/// </summary>
public class DragonEnemyFinder : MonoBehaviour
{	
	public PhotonView PhotonView;

	public Controller PlayerController;

	/// <summary>
	/// Скорость уменьшения размера. Иными словами через сколько секунд сфера уменьшится до нуля 
	/// при условии что сфера имеет размер 1.
	/// </summary>
	public float SpeedOfSizing;
	
	private DragonSlave _dragonScript;

	/// <summary>
	/// Дракон.
	/// </summary>
	public DragonSlave DragonScript
	{
		get { return _dragonScript; }

		set
		{
			_dragonScript = value;
			// Travel distance is DragonRange divided by 100, so the 1000 set by DragonSlave gives
			// 10 units, covered over the skill animation's length.
			StartCoroutine(MoveToPosition(transform.position +
				transform.forward * (_dragonScript.DragonRange / 100f), _dragonScript.TimeForEndingAnimation));
		}
	}

	private void OnEnable()
	{
		// Lines the effect up with the caster each time it is switched on, so the flight starts
		// from the player.
		transform.parent.rotation = PlayerController.transform.rotation;
		transform.parent.position = PlayerController.transform.position;
	}

	private List<Collider> _damagedColliders = new List<Collider>();

	public void OnTriggerEnter(Collider coll)
	{
		if (!PhotonView.isMine)
		{
			return;
		}
		
		// Each collider is hit at most once per flight; the list is cleared when the flight ends.
		if (_damagedColliders.Contains(coll))
		{
			return;
		}

		var hitController = coll.GetComponent<Controller>();
		if (hitController && !hitController.IsDie && hitController.Characteristics.IsSentinel != PlayerController.Characteristics.IsSentinel)
		{
			// Передаём урон, если колайдер - игрок и он жывой
			var hitView = hitController.PhotonViewObject;
			hitView.RPC("SyncDamage", PhotonTargets.AllBuffered, hitView.viewID, _dragonScript.DragonDamage, PlayerController.PhotonViewObject.viewID);
		}

		_damagedColliders.Add(coll);
	}

	#region Move to position
	public IEnumerator MoveToPosition(Vector3 positionTarget, float timeToMove)
	{
		var currentPos = transform.position;

		var t = 0f;
		while (t < 1)
		{
			t += Time.deltaTime / timeToMove;
			try
			{
				// Adds a shrinking step each frame, so the radius grows fast and then levels off:
				// SpeedOfSizing 0.5 at t 0.25 adds 0.375.
				Collider.radius += SpeedOfSizing - SpeedOfSizing * t; 
				transform.position = Vector3.Lerp(currentPos, positionTarget, t); 
			}
			catch
			{
			}
			yield return null;
		}
		
		Collider.radius = 0.1f;
		gameObject.transform.localPosition = Vector3.zero;
		_damagedColliders.Clear();
		
		transform.parent.gameObject.SetActive(false);

		PhotonView.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill", false);
	}

	public CapsuleCollider Collider;

	#endregion
}
