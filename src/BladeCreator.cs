/*
 * Attaches a blade particle and a glow to a target player when a two-element payload arrives
 * through PhotonFX. FixedUpdate polls the payload. Init resolves the target by its PhotonView id,
 * and StartCreator aims the LongParticle at that target and turns it on. The glow then follows the
 * particle's IsTurnedOn state: it moves under the target while the particle is on and back beside
 * the blade when it is off.
 */
using UnityEngine;

public class BladeCreator : MonoBehaviour
{
    public PhotonView PhotonViewObject;
    public PhotonFX PhotonFXObject;
    public GameObject EndlessGlow;
    public GameObject InitialBlade;
    private Transform _target;
    private LongParticle _particleTrigger;

    private void Start()
    {
        _particleTrigger = InitialBlade.GetComponent<LongParticle>();
    }

    /// <summary>
    /// Unknown ids are ignored; the target is the PlayerCharacteristics found under that view.
    /// </summary>
    private void Init(int photonId)
    {
        var photonView = PhotonView.Find(photonId);
        if (!photonView)
        {
            return;
        }

        var targetCharacteristics = photonView.GetComponentInChildren<PlayerCharacteristics>();
        StartCreator(targetCharacteristics.transform);
    }

    public void StartCreator(Transform target)
    {
        _target = target;
        _particleTrigger.TargetTransform = _target;
        _particleTrigger.IsTurnedOn = true;
    }

    private void OnDestroy()
    {
        // The glow may sit under another player's transform, so it would outlive this object
        // unless it is destroyed here.
        Destroy(EndlessGlow);
    }

    private void FixedUpdate()
    {
        // A two-element payload is the blade's target data; element 0 is the PhotonView id of the
        // target. It is erased once read, so the blade starts once per strike.
        if (PhotonFXObject.OnSyncData != null && PhotonFXObject.OnSyncData.Length == 2)
        {
            Init((int) PhotonFXObject.OnSyncData[0]);
            PhotonFXObject.SyncOneTimeDataErase();
        }

        if (_particleTrigger.IsTurnedOn && !EndlessGlow.activeSelf)
        {
            EndlessGlow.transform.parent = _target.transform;
            EndlessGlow.transform.localScale = new Vector3(1f, 1f, 1f);
            EndlessGlow.transform.localPosition = new Vector3(0, 2, 0);
            EndlessGlow.SetActive(true);
        }
        else if (!_particleTrigger.IsTurnedOn && EndlessGlow.activeSelf)
        {
            EndlessGlow.transform.parent = InitialBlade.transform.parent;
            EndlessGlow.SetActive(false);
        }
    }
}
