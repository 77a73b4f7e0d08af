/*
 * Applies a hit to the parent's PlayerCharacteristics. It scales the damage by armor, subtracts
 * it, notifies SetDamageHandler, sends a blood RPC for strong melee hits, handles death, and plays
 * a damage sound at most every 3 s.
 */
using UnityEngine;

public class GeneralNPCScript : MonoBehaviour
{
    /// <summary>
    /// Receives the damage after armor scaling, together with the attacker.
    /// </summary>
    public delegate void SetDamageHandlerDelegate(double damage, PlayerCharacteristics enemyCharacteristics);
    public SetDamageHandlerDelegate SetDamageHandler;
    public GameObject MainPlayer;
    private Controller _controller;
    private PlayerCharacteristics _characteristics;
    private PlayerAudio _playerAudio;
    private double _damageAudioTime;

    private void OnEnable() {
        _characteristics = transform.GetComponentInParent<PlayerCharacteristics>();
        _controller = transform.GetComponentInParent<Controller>();
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        // Audio is cached only when present, and it is refreshed again in SetDamage so a later
        // assignment is picked up.
        if (_controller.PlayerAudio != null)
        {
            _playerAudio = _controller.PlayerAudio;
        }
    }


    /// <summary>
    /// Returns true only for the hit that takes health to 0 or below.
    /// </summary>
    public bool SetDamage(double damageLevel, bool isEnemyMelee, PlayerCharacteristics enemyCharacteristics) {
        damageLevel *= _characteristics.GetArmorMultiplier();

        _characteristics.Model.HealthCurrent -= damageLevel;

        if (SetDamageHandler != null)
            SetDamageHandler(damageLevel, enemyCharacteristics);

        if (isEnemyMelee) {
            // Melee hits of 100 or more send true and hits of 30 to 99 send false, buffered for
            // all clients; smaller hits send nothing.
            if (damageLevel >= 100)
                _controller.PhotonViewObject.RPC("SetBlood", PhotonTargets.AllBuffered, true);
            else if (damageLevel >= 30)
                _controller.PhotonViewObject.RPC("SetBlood", PhotonTargets.AllBuffered, false);
        }

        // Clamps health to 0, runs the death handlers, deactivates this object and returns before
        // any sound.
        if (_characteristics.Model.HealthCurrent <= 0) {
            _characteristics.Model.HealthCurrent = 0;
            if (MainPlayer.GetComponentInChildren<FieldOfView>() != null)
                MainPlayer.GetComponentInChildren<FieldOfView>().Die();
            if (MainPlayer.GetComponent<Controller>() != null)
                MainPlayer.GetComponent<Controller>().Die();
            gameObject.SetActive(false);
            return true;
        }
        if (_controller.PlayerAudio != null)
        {
            _playerAudio = _controller.PlayerAudio;
        }
        // _damageAudioTime starts at 0, so the first hit plays at once and later sounds are at
        // least 3 s apart.
        if (_playerAudio != null && Time.time >= _damageAudioTime + 3)
        {
            _playerAudio.PlaySound("Damage");
            _damageAudioTime = Time.time;
        }
        return false;
    }
}
