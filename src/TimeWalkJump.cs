/*
 * Draws a dash trail. When PhotonFX holds one-time data, it reads a duration and a target, starts
 * 4 units below the player, and leaves a copy of itself 3 units further ahead, at most every 0.05
 * s, until the time runs out or a copy is near the target.
 */
using UnityEngine;

public class TimeWalkJump : MonoBehaviour
{
    public PhotonView PhotonViewObject;
    public PhotonFX PhotonFXObject;

    public Controller PlayerController;

    private float _lastTimePuttedCopy;
    private float _finTime;
    private float _startEffectTime;

    private Vector3 _lastCopyLocation;
    private Vector3 _timeWalkPositionTarget;
    private bool _isStartedEffect;
    private float _lastLocationDistance;

    private void FixedUpdate()
    {
        if (!_isStartedEffect && PhotonFXObject.OnSyncData != null)
        {
            transform.position = PlayerController.transform.position - PlayerController.transform.up * 4;
            _finTime = (float)PhotonFXObject.OnSyncData[0];
            _timeWalkPositionTarget = (Vector3)PhotonFXObject.OnSyncData[1];
            PlayerController.transform.LookAt(new Vector3(_timeWalkPositionTarget.x, PlayerController.transform.position.y, _timeWalkPositionTarget.z));

            _lastCopyLocation = transform.position;
            _startEffectTime = Time.time;
            _isStartedEffect = true;

            // Erasing the data keeps the next tick from starting the effect again.
            PhotonFXObject.SyncOneTimeDataErase();
        }

        if (!_isStartedEffect)
            return;

        // On the first run _lastTimePuttedCopy is 0, so the first copy is placed on the first
        // active tick.
        if (Time.time >= _lastTimePuttedCopy + 0.05)
        {
            var copy = Instantiate(gameObject, _lastCopyLocation + PlayerController.transform.forward * 3, 
                PlayerController.transform.rotation, PlayerController.transform.parent);
            copy.GetComponent<ParticlesAutoDestroyer>().enabled = true;
            _lastCopyLocation = copy.transform.position;
            _lastTimePuttedCopy = Time.time;
            _lastLocationDistance = Calc.GetSqrDistLinear(_lastCopyLocation, _timeWalkPositionTarget);
        }

        // Distances are squared, so 5 means within about 2.24 units of the target.
        if (Time.time >= _startEffectTime + _finTime || _lastLocationDistance <= 5f)
        {
            _isStartedEffect = false;
            gameObject.SetActive(false);
        }
    }
}
