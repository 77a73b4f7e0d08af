/*
 * Tracks the non-bot creeps inside this trigger whose IsSentinel matches the zone's. Each physics
 * step it sets IsSafe when at least one of them has health above MinHPMultiBlocker times its
 * maximum. AIZeus reads IsSafe to choose between retreating and advancing.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerZone : MonoBehaviour {

    /// <summary>
    /// A fraction of maximum health; with 0.3, a creep with 100 max health must have more than 30.
    /// </summary>
    public double MinHPMultiBlocker;
    public bool IsSentinel;
    public bool IsSafe;
    public List<PlayerCharacteristics> _enemyCharacteristics;
	void Start () {
    }

    void FixedUpdate() {
        // Reset every step, so a creep that dies or weakens stops counting straight away.
        IsSafe = false;
        if (_enemyCharacteristics.Count > 0) {
            for (int i = 0; i < _enemyCharacteristics.Count; i++) {
                var creep = _enemyCharacteristics[i];
                if (creep.Model.HealthCurrent <= 0) {
                    // Removing inside the forward loop shifts the next entry into index i, so i
                    // steps back to check it in this pass.
                    _enemyCharacteristics.Remove(creep);
                    i--;
                    continue;
                }

                // The first creep above the threshold sets IsSafe and ends the scan.
                var isAboveMinHealth = creep.Model.HealthCurrent > creep.Model.HealthMax * MinHPMultiBlocker;
                if (!isAboveMinHealth)
                    continue;
                IsSafe = true;
                break;
            }
        }
    }

    private void OnTriggerEnter(Collider target) {

        var playerCharacteristics = target.GetComponent<PlayerCharacteristics>();
        if (playerCharacteristics == null)
            return;

        // Duplicates are ignored, and the component must sit on the collider's own object.
        if (!_enemyCharacteristics.Contains(playerCharacteristics) && playerCharacteristics.IsSentinel == IsSentinel && playerCharacteristics.IsCreep && !playerCharacteristics.IsBot)
            _enemyCharacteristics.Add(playerCharacteristics);
    }

    private void OnTriggerExit(Collider target) {

        var playerCharacteristics = target.GetComponent<PlayerCharacteristics>();
        if (playerCharacteristics == null)
            return;

        if (_enemyCharacteristics.Contains(playerCharacteristics))
            _enemyCharacteristics.Remove(playerCharacteristics);
    }
}
