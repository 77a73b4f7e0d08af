/*
 * Runs the chronosphere's area effect. Once synced data arrives, it reads a duration from the
 * first element, sizes the particles to match and plays them. On the copy this client owns, it
 * enables the trigger so that other units entering are stunned by RPC and the main player gains
 * movement speed. When the duration runs out, the owner erases the buffered data, reverses each
 * stun and speed boost it applied, turns the wearing flag off and deactivates the object.
 * Disabling always resets the started flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChronosphereKeeper : MonoBehaviour
{
    public SphereCollider Trigger;
    public ParticleSystem Particles;
    public Transform FreezedPosition;
    public PhotonFX PhotonFXObject;

    private float _finTime;

    private bool _isStartedEffect;

    private float _startedTime;

    private PhotonView _photonView;

    private bool _isMainPlayerInView;

    /// <summary>
    /// Units stunned by this effect, kept so each one can be unstunned on exit or expiry.
    /// </summary>
    List<Controller> FreezedUnits = new List<Controller>();
    private PlayerCharacteristics _playerCharacteristics;

    void OnEnable()
    {
        if (FreezedPosition != null && FreezedPosition.gameObject.activeSelf)
        {
            _photonView = FreezedPosition.parent.GetComponent<PhotonView>();
            _playerCharacteristics = FreezedPosition.GetComponent<PlayerCharacteristics>();
            // Sits four units below the anchor along its up axis.
            transform.position = FreezedPosition.position - FreezedPosition.transform.up * 4;
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        // Only the owner applies effects, so stuns and speed changes are sent once rather than by
        // every client.
        if (_isStartedEffect && _photonView.isMine)
        {
            var controller = collider.gameObject.GetComponent<Controller>();
            if (controller == null)
                return;

            if (Picker.MainController == controller)
            {
                // Paired with the subtraction on exit or expiry. _isMainPlayerInView lets expiry
                // undo the boost only while the player is still inside.
                Picker.MainCharacteristics.Model.SpeedOfMove += 1000;
                _isMainPlayerInView = true;
            }
            else
            {
                controller.PhotonViewObject.RPC("SetStunToEnemy", PhotonTargets.All, true);
                FreezedUnits.Add(controller);
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (_isStartedEffect && _photonView.isMine)
        {
            var controller = collider.gameObject.GetComponent<Controller>();
            if (controller == null)
                return;

            if (Picker.MainController == controller)
            {
                Picker.MainCharacteristics.Model.SpeedOfMove -= 1000;
                _isMainPlayerInView = false;
            }
            else
            {
                // The membership check avoids an unstun RPC for units that entered before the
                // effect started.
                if (FreezedUnits.Contains(controller))
                {
                    FreezedUnits.Remove(controller);
                    controller.PhotonViewObject.RPC("SetStunToEnemy", PhotonTargets.All, false);
                }
            }
        }
    }

    void OnDisable()
    {
        _isStartedEffect = false;
    }

    void FixedUpdate()
    {
        if (_isStartedEffect == false)
        {
            // Non-owners also reach this, so every client plays the particles for the same
            // duration.
            if (PhotonFXObject.OnSyncData != null)
            {
                _finTime = (float)PhotonFXObject.OnSyncData[0];
                if (!Particles.isStopped)
                    Particles.Stop();
                var main = Particles.main;
                main.duration = _finTime;
                main.startLifetime = _finTime;
                Particles.Play();
                _startedTime = Time.time;
                _isStartedEffect = true;
            }
        }

        if (!_isStartedEffect)
            return;

        if (_photonView.isMine)
        {
            if (Trigger.enabled == false)
                Trigger.enabled = true;

            // For example, a duration of 5 ends the effect five seconds after the particles
            // started.
            if (Time.time > _startedTime + _finTime)
            {
                _photonView.RPC("SyncOneTimeDataErase", PhotonTargets.AllBuffered);
                Trigger.enabled = false;
                _isStartedEffect = false;
                if (_isMainPlayerInView)
                {
                    Picker.MainCharacteristics.Model.SpeedOfMove -= 1000;
                    _isMainPlayerInView = false;
                }

                foreach (var unit in FreezedUnits)
                    unit.PhotonViewObject.RPC("SetStunToEnemy", PhotonTargets.All, false);
                FreezedUnits.Clear();

                Picker.MainController.PhotonViewObject.RPC("ChangeWearing", PhotonTargets.AllBuffered, "SpecialForSkill3", false);
                gameObject.SetActive(false);
            }
        }
    }
}
