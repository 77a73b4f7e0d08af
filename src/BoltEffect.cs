/*
 * Plays the lightning bolt impact on each client from one-time sync data holding a position and an
 * enemy view id. A zero position means the bolt was aimed at a unit, so the effect is placed 3
 * units above that unit. On the owning client it also shows a vision area and sends a short stun.
 * The effect hides again 3 s after it starts.
 */
using UnityEngine;

public class BoltEffect : MonoBehaviour
{
    public FieldOfView BoltVision;
    public GameObject Effect;
    public PhotonFX PhotonFXObject;
    public PhotonView PhotonViewObject;
    private bool _isStartedEffect;
    private Vector3 _effectPosition;
    private Controller _enemyController;
    private float _startedTime;

    private void FixedUpdate()
    {
        if (!_isStartedEffect && PhotonFXObject.OnSyncData != null)
        {
            if (!(PhotonFXObject.OnSyncData[0] is Vector3))
                return;
           
            _effectPosition = (Vector3) PhotonFXObject.OnSyncData[0];
            // This pair matches what LightningBolt sends: its target point and the struck enemy's
            // view id.
            var viewOfEnemyId = (int) PhotonFXObject.OnSyncData[1];
            if (_effectPosition == Vector3.zero)
            {
                var pView = PhotonView.Find(viewOfEnemyId);
                _enemyController = pView ? pView.GetComponentInChildren<Controller>() : null;
                if (_enemyController == null)
                {
                    // The enemy is gone (destroyed, or dead and hidden): the data is dropped and
                    // the effect hides, as at its end.
                    PhotonFXObject.SyncOneTimeDataErase();
                    gameObject.SetActive(false);
                    return;
                }
                _effectPosition = _enemyController.transform.position + Vector3.up * 3f;
            }

            Effect.transform.position = _effectPosition;
            Effect.SetActive(true);
            // Only the owner reveals vision and stuns, so the 0.2 stun is sent once rather than by
            // every client.
            if (PhotonViewObject.isMine)
            {
                BoltVision.gameObject.SetActive(true);
                BoltVision.RenderVision();
            }
            if (_enemyController != null && PhotonViewObject.isMine)
            {
                _enemyController.PhotonViewObject.RPC("SetDebuff", PhotonTargets.AllBuffered, "stun", 0.2, PhotonViewObject.viewID);
            }
            _isStartedEffect = true;
            _startedTime = Time.time;
        }

        if (!_isStartedEffect)
            return;
        // The data is erased on every tick while the effect runs, so a repeat cannot restart it.
        PhotonFXObject.SyncOneTimeDataErase();
        if (Time.time >= _startedTime + 3f)
        {
            _enemyController = null;
            _isStartedEffect = false;
            Effect.SetActive(false);
            gameObject.SetActive(false);
        }
    }
}
