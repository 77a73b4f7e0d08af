/*
 * Applies the aura's effects, but only on the owning client. Trigger contacts add living enemies
 * of the other side to _objectsToHit and slow them. Every third of a second, FixedUpdate damages
 * each listed enemy through RPC and lowers the caster's own health directly. Leaving the trigger,
 * or a call to RemoveDebuffFromEnemy, lifts the slow and drops the enemy from the list. If the
 * caster's health reaches zero, the death calls run and the object hides itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class RotCatcher : MonoBehaviour
{
    public PhotonView PhotonViewObject;
    public Rot RotScript;
    public GameObject MainPlayer;

    private PlayerCharacteristics _mainPlayerCharacteristics;
    private Controller _mainPlayerController;
    private float _lastHitTime;
    /// <summary>
    /// Enemies currently inside the aura and slowed, each listed at most once.
    /// </summary>
    private List<GameObject> _objectsToHit = new List<GameObject>();

    private void Start()
    {
        _lastHitTime = Time.time;
    }

    private void FixedUpdate()
    {
        // Other clients skip all logic and only receive its results through the RPCs.
        if (!PhotonViewObject.isMine)
        {
            return;
        }
        
        // OnTriggerStay collects nothing until these are set here.
        if (_mainPlayerCharacteristics == null)
        {
            _mainPlayerCharacteristics = MainPlayer.GetComponent<PlayerCharacteristics>();
            _mainPlayerController = MainPlayer.GetComponent<Controller>();
        }

        if (_mainPlayerController.IsDie)
        {
            gameObject.SetActive(false);
            return;
        }

        // At most one tick per 1/3 s. Example: at RotDamage 6, each enemy takes 18 per second.
        if (Time.time < _lastHitTime + 1f / 3f)
        {
            return;
        }

        for (var i = 0; i < _objectsToHit.Count; i++)
        {
            // Destroyed objects are removed, and the index steps back so the entry shifted into
            // this slot is not skipped.
            if (_objectsToHit[i] == null)
            {
                _objectsToHit.Remove(_objectsToHit[i]);
                i--;
                continue;
            }

            var pv = _objectsToHit[i].GetComponentInParent<PhotonView>();
            
            pv.RPC("SyncDamage", PhotonTargets.AllBuffered, 
                pv.viewID, RotScript.RotDamage, _mainPlayerCharacteristics.GetComponentInParent<PhotonView>().viewID);
        }
        
        
        // The caster takes damage on every tick even with no enemies inside, scaled by its own
        // armor multiplier.
        double damage = RotScript.RotDamage * _mainPlayerCharacteristics.GetArmorMultiplier();
        
        _mainPlayerCharacteristics.Model.HealthCurrent -= damage;
        // Health is clamped at zero before the FieldOfView and Controller death calls.
        if (_mainPlayerCharacteristics.Model.HealthCurrent <= 0)
        {
            _mainPlayerCharacteristics.Model.HealthCurrent = 0;
                
            if (MainPlayer.GetComponentInChildren<FieldOfView>() != null)
                MainPlayer.GetComponentInChildren<FieldOfView>().Die();
            if(MainPlayer.GetComponent<Controller>() != null)
                MainPlayer.GetComponent<Controller>().Die();
            
            gameObject.SetActive(false);
        }

        _lastHitTime = Time.time;
    }

    private void OnTriggerStay(Collider collider)
    {
        // Отлавливаем каждый игрорвой объект, попвший в зону магии
        if (!PhotonViewObject.isMine)
        {
            return;
        }
        
        if (_mainPlayerCharacteristics == null)
        {
            return;
        }

        var victimCharacteristics = collider.gameObject.GetComponent<PlayerCharacteristics>();
        var victimController = collider.gameObject.GetComponent<Controller>();
        
        // Colliders without PlayerCharacteristics on the same object are ignored.
        if (victimCharacteristics != null)
        {
            // Потом в ифе добавляем проверку на к какой фракции себя отнёс пользователь. Если фракции разные, то выполняем код.
            // При этом, если игрок, по которому мы сейчас проходил циклом - есть наш текущий главный игрок, то мы его пропускаем
            if(victimCharacteristics.IsSentinel != _mainPlayerCharacteristics.IsSentinel && !victimController.IsDie
                && !_objectsToHit.Contains(collider.gameObject))
            {
                // The list check makes the slow RPC fire only on first entry, not on every frame
                // spent in the trigger.
                _objectsToHit.Add(collider.gameObject);

                var pv = collider.transform.GetComponentInParent<PhotonView>();
                pv.RPC("SetDebuff", PhotonTargets.AllBuffered, "slow", RotScript.RotSlowMoving,
                    RotScript.PlayerPhotonView.viewID);
            }
        }
    }
    
    // Снятие слоу-дебаффа при выключении магии
    public void RemoveDebuffFromEnemy(bool isAllRemove, GameObject enemy = null)
    {
        if (isAllRemove)
        {
            // Walks backwards because each nested call removes its own entry from the list.
            for (var i = _objectsToHit.Count - 1; i >= 0; i--)
            {
                RemoveDebuffFromEnemy(false, _objectsToHit[i]);
            }
        }
        
        // After the bulk pass, enemy is null, so the call ends here.
        if (enemy == null)
        {
            return;
        }
        
        var pv = enemy.transform.GetComponentInParent<PhotonView>();
        // The RPC is skipped when the enemy view or Rot script is gone, but the entry is still
        // removed below.
        if (pv != null && RotScript != null && RotScript.PlayerPhotonView != null)
        {
            pv.RPC("RemoveDebuff", PhotonTargets.AllBuffered, "slow", RotScript.PlayerPhotonView.viewID);
        }
        
        _objectsToHit.RemoveAll(x => x == enemy);
    }
        
    private void OnTriggerExit(Collider collider)
    {
        if (!PhotonViewObject.isMine)
        {
            return;
        }
        
        // Если объект покинул зону коллайдера, то выполняем снятие дебаффа
        if (_objectsToHit.Contains(collider.gameObject))
        {
            RemoveDebuffFromEnemy(false, collider.gameObject);
        }
    }
}
