/*
 * Turns the local player's camera input into movement and targeting once per physics step. A tap
 * is handled only when the camera's ClickedStamp differs from _lastMoveHash. Taps on a player or
 * tower select it and walk to it if it is alive, other taps raycast the scene for a ground point,
 * and stick input steers continuously. The last selected controller or tower is kept so the next
 * tap, ClearSelection or OnDestroy can unselect it.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
	public PlayerCharacteristics Characteristics;
	public Controller ControllerScript;
	public GeneralNPCScript NPCScript;
	public PhotonView PhotonViewObject;
	public GameObject ArrowsParticle;
	private TouchCameraMove _mainCameraMove;
	/// <summary>
	/// Stamp value of the last tap already handled.
	/// </summary>
	private ulong _lastMoveHash;
	private double _playingAudioWalkTime;
	private double _playingAudioAttackTime;
	private Controller _lastSelectedController;
	private Tower _lastSelectedTower;

	private void FixedUpdate()
	{
		if (!_mainCameraMove)
		{
			_mainCameraMove = Picker.MainCamera.GetComponent<TouchCameraMove>();
			if (_mainCameraMove && PhotonViewObject.isMine)
			{
				_lastMoveHash = _mainCameraMove.ClickedStamp;
			}
		}
		// While stunned or told to skip, pending taps are absorbed by catching the stored stamp up
		// to the camera's, so they do not fire once control returns.
		if (ControllerScript.IsStunned || _mainCameraMove.SkipMove)
		{
			_lastMoveHash = _mainCameraMove.ClickedStamp;
		}
		else
		{
			if (!_mainCameraMove || !PhotonViewObject.isMine)
			{
				return;
			}
			if (_mainCameraMove.IsStickMoves)
			{
				// The stick target sits 3 units per stick unit from the player on the ground
				// plane. Example: stick (0.5, -1) at (10, 0, 4) moves toward (11.5, 0, 1).
				ControllerScript.Move(new Vector3(transform.position.x + _mainCameraMove.StickMovement.x * 3f, transform.position.y, transform.position.z + _mainCameraMove.StickMovement.y * 3f));
				AvatarClick.IsFollowPlayerWithCamera = true;
			}
			else if (AvatarClick.IsFollowPlayerWithCamera)
			{
				AvatarClick.IsFollowPlayerWithCamera = false;
			}
			if (_mainCameraMove.ClickedStamp.Equals(_lastMoveHash))
			{
				return;
			}
			if (_lastSelectedController)
			{
				_lastSelectedController.Unselect();
			}
			if (_lastSelectedTower)
			{
				_lastSelectedTower.Unselect();
			}
			if (_mainCameraMove.ClickedPlayer != null)
			{
				GameObject clickedPlayer = _mainCameraMove.ClickedPlayer;
				bool isTargetAlive = false;
				if (clickedPlayer.gameObject.name == "TowerShower")
				{
					Tower tower = clickedPlayer.transform.parent.GetComponentInChildren<Tower>();
					_lastSelectedTower = tower;
					_lastSelectedTower.Select(tower.IsSentinel != Characteristics.IsSentinel);
					if (!tower.IsDestroy)
					{
						isTargetAlive = true;
					}
				}
				else
				{
					PlayerCharacteristics targetCharacteristics = clickedPlayer.gameObject.GetComponentInParent<PlayerCharacteristics>();
					if (targetCharacteristics != null)
					{
						Controller targetController = targetCharacteristics.GetComponent<Controller>();
						_lastSelectedController = targetController;
						_lastSelectedController.Select(targetCharacteristics.IsSentinel != Characteristics.IsSentinel);
						if (!targetController.IsDie)
						{
							isTargetAlive = true;
						}
					}
				}
				if (isTargetAlive)
				{
					// Voice lines have a 6 second cooldown, with separate timers for attack and
					// walk lines: an attack line at 10 s silences later attack taps until 16 s.
					if (Time.time >= _playingAudioAttackTime + 6.0)
					{
						ControllerScript.PlayerAudio.PlaySound("Attack");
						_playingAudioAttackTime = Time.time;
					}
					ControllerScript.Move(clickedPlayer.transform, true, false);
					// A dead target stays selected but is not walked to.
					_mainCameraMove.ClickedPlayer = null;
				}
			}
			else
			{
				ShootRay();
			}
			// Writing the stored value back into the camera makes the next step's comparison
			// match, so each tap is handled once.
			_mainCameraMove.ClickedStamp = _lastMoveHash;
		}
	}

	private void OnDestroy()
	{
		if (_lastSelectedController)
		{
			_lastSelectedController.Unselect();
		}
		if (_lastSelectedTower)
		{
			_lastSelectedTower.Unselect();
		}
	}

	private void ShootRay()
	{
		if (Picker.MainController.IsDie)
		{
			return;
		}
		Ray ray = Picker.MainCamera.ScreenPointToRay(_mainCameraMove.LastTouchPosition);
		// A ray that hits nothing leaves the player where it is.
		if (Physics.Raycast(ray, out var hitInfo, float.PositiveInfinity))
		{
			if (ArrowsParticle != null)
			{
				Object.Instantiate(ArrowsParticle, hitInfo.point, Quaternion.identity);
			}
			if (ControllerScript)
			{
				if (Time.time >= _playingAudioWalkTime + 6.0)
				{
					ControllerScript.PlayerAudio.PlaySound("Moving");
					_playingAudioWalkTime = Time.time;
				}
				ControllerScript.Move(hitInfo.point);
			}
		}
	}

	public void ClearSelection()
	{
		if (_lastSelectedController)
		{
			_lastSelectedController.Unselect();
		}
		if (_lastSelectedTower)
		{
			_lastSelectedTower.Unselect();
		}
	}

	/// <summary>
	/// Only records the selection for later unselecting; it does not unselect the previous one.
	/// </summary>
	public void SetSelection(bool isPlayer, Controller controller = null, Tower tower = null)
	{
		if (isPlayer)
		{
			_lastSelectedController = controller;
		}
		else
		{
			_lastSelectedTower = tower;
		}
	}
}
