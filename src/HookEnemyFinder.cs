/*
 * Moves the flying hook on every client. FixedUpdate waits until PhotonFXObject.OnSyncData holds
 * the values Hook sends. Init then places the hook at the start position, aims it along Parent's
 * forward and starts the outbound coroutine. On the owner, the first trigger hit on a living
 * character broadcasts SetCatchedObject, and opponents also get a damage RPC. A catch, reaching
 * the target or a time limit starts MoveBack toward the rope anchor. MoveBack ends with the owner
 * calling Hook.StopSkill. OnDisable stops the coroutine, erases the sync data and releases the
 * caught unit.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class HookEnemyFinder : MonoBehaviour
{

  public bool IsStarted;

  public GameObject Parent;
  public GameObject catchedObject;
  public Hook HookScript;
  public HookMover RopeHook;

  public PhotonView PhotonViewObject;
  public PhotonFX PhotonFXObject;

  private Vector3 _lastPosition;
  private Quaternion _lastRotation;
  private PhotonView _photonViewEnemy;
  private Coroutine _lastRoutine;
  private Vector3 _correctPlayerPos;
  private Quaternion _correctPlayerRot;
  private bool _isActive;
  private bool _firstTake = true;
  private Vector3 _hookPositionTarget;
  private Vector3 _hookStartPosition;
  private float _timeForEndingAnimation;
  private float _startAnimationTime;

  private const int StartPositionInd = 0;
  private const int TimeForEndAnimInd = 1;
  private const int HookRangeInd = 2;

  private bool _hookGoesBack;

  public Vector3 Init(Vector3 startPosition)
  {
    _timeForEndingAnimation = (float)PhotonFXObject.OnSyncData[TimeForEndAnimInd];
    _startAnimationTime = Time.time;
    _hookGoesBack = false;
    catchedObject = null;
    _photonViewEnemy = null;
    transform.position = _hookStartPosition = startPosition;

    transform.LookAt(startPosition + Parent.transform.forward);
    transform.GetChild(0).gameObject.SetActive(true);
    RopeHook.gameObject.SetActive(true);
    // Travel distance is range / 18 - 42: range 1100 gives about 19.1 units, range 1400 about
    // 35.8.
    _hookPositionTarget = transform.position + transform.forward.normalized
                          * ((float)PhotonFXObject.OnSyncData[HookRangeInd] / 18f - 42);
    IsStarted = true;
    StartHook(_hookPositionTarget, _timeForEndingAnimation);
    return transform.position;
  }

  public void StartHook(Vector3 hookPositionTarget, float timeForEndingAnimation)
  {
    // The outbound leg takes 38.4% of the clip length, for example 0.768 s for a 2 s clip.
    _lastRoutine = StartCoroutine(MoveToPosition(transform, hookPositionTarget, timeForEndingAnimation*0.384f, false));
  }

  public void StopHook(float timeForEndingAnimation)
  {
    if (_lastRoutine != null)
      StopCoroutine(_lastRoutine);
    // Replaces any running leg. The return takes 35% of the clip length, for example 0.7 s for a 2
    // s clip.
    _lastRoutine = StartCoroutine(MoveBack(transform, timeForEndingAnimation*0.35f, true));
  }

  public void SetCatchedObject(GameObject catchedGO)
  {
    catchedObject = catchedGO;
    // Snaps the hook 1.5 units above the unit. FixedUpdate then pulls the unit toward 1.5 below
    // the hook, so it trails the hook back.
    transform.position = catchedObject.transform.position + catchedObject.transform.up * 1.5f;
    _hookGoesBack = true;
    if (!_photonViewEnemy)
    {
      _photonViewEnemy = catchedObject.gameObject.GetComponentInParent<PhotonView>();
    }
    // Only the client owning the caught unit stuns it. Its PhotonTransformView is switched off on
    // each client so syncing does not fight the pull.
    if (_photonViewEnemy.isMine)
      catchedObject.GetComponent<Controller>().IsStunned = true;
    catchedObject.GetComponentInParent<PhotonTransformView>().enabled = false;
    StopHook(_timeForEndingAnimation);
  }

  public void OnTriggerEnter(Collider collider)
  {
    if (!IsStarted) return;
    if (!PhotonViewObject.isMine) return;
    // Allows one catch per throw and none on the way back.
    if (catchedObject || _hookGoesBack) return;
    var go = collider.gameObject;
    if (go == Parent) return;
    if (go.GetComponent<PlayerCharacteristics>() == null) return;
    if (go.GetComponent<Controller>().IsDie) return;
    _photonViewEnemy = go.GetComponentInParent<PhotonView>();
    // Any living character is caught, allies included. Damage below applies only when the sides
    // differ.
    PhotonViewObject.RPC("SetCatchedObject", PhotonTargets.AllBuffered, _photonViewEnemy.viewID);
    if (Parent.GetComponent<PlayerCharacteristics>().IsSentinel !=
        go.GetComponent<PlayerCharacteristics>().IsSentinel)
    {
      _photonViewEnemy.RPC("SyncDamage", PhotonTargets.AllBuffered, _photonViewEnemy.viewID, HookScript.HookDamage,
        Parent.GetComponentInParent<PhotonView>().viewID);
    }
  }

  void OnDisable()
  {
    if (_lastRoutine != null)
      StopCoroutine(_lastRoutine);
    _lastRoutine = null;
    _hookGoesBack = false;
    IsStarted = false;
    // Only the owner erases the buffered launch data.
    if (PhotonViewObject.isMine)
      PhotonViewObject.RPC("SyncOneTimeDataErase", PhotonTargets.AllBuffered);
    RopeHook.gameObject.SetActive(false);
    if (catchedObject == null) return;
    if (!_photonViewEnemy)
    {
      _photonViewEnemy = catchedObject.gameObject.GetComponentInParent<PhotonView>();
    }
    // The unit's owner unstuns it and asks all clients to turn its transform view back on.
    if (_photonViewEnemy.isMine)
    {
      catchedObject.GetComponent<Controller>().IsStunned = false;
      _photonViewEnemy.RPC("TurnOnMyTransformView", PhotonTargets.All);
    }
  }
  void FixedUpdate()
  {
    if (!IsStarted && PhotonFXObject.OnSyncData != null)
      Init((Vector3)PhotonFXObject.OnSyncData[StartPositionInd]);
    if (!IsStarted) return;
    if (catchedObject != null)
    {
      // Moves a tenth of the gap per 0.01 s of frame time, so the unit eases after the hook.
      catchedObject.transform.position = Vector3.Lerp(catchedObject.transform.position, new Vector3(transform.position.x, transform.position.y-1.5f, transform.position.z),
        Time.deltaTime*10);
    }
    else
    {
      if (!_hookGoesBack)
      {
        float currentDistance = Calc.GetDistance(_hookPositionTarget, transform.position);
        if (currentDistance <= 0)
        {
          _hookGoesBack = true;
          StopHook(_timeForEndingAnimation);
        }
      }
      // A safety cutoff at 46.88% of the clip length, for example 0.94 s for a 2 s clip, turns the
      // hook back even before it arrives.
      if (Time.time >= (_startAnimationTime + _timeForEndingAnimation*0.4688) && !_hookGoesBack)
      {
        _hookGoesBack = true;
        StopHook(_timeForEndingAnimation);
      }
    }
  }

  public IEnumerator MoveToPosition(Transform hookTransform, Vector3 position, float timeToMove, bool isBack)
  {
    var currentPos = hookTransform.position;
    var t = 0f;
    while (t < 1)
    {
      // t grows by frame time over the leg duration, so the lerp reaches the target after
      // timeToMove seconds.
      t += Time.deltaTime/timeToMove;
      try
      {
        hookTransform.position = Vector3.Lerp(currentPos, position, t);
        RopeHook.SetTextureSizes();
      }
      catch
      {
      }
      yield return null;
    }
  }

  public IEnumerator MoveBack(Transform hookTransform, float timeToMove, bool isBack)
  {
    var currentPos = hookTransform.position;
    var t = 0f;
    while (t < 1)
    {
      t += Time.deltaTime/timeToMove;
      try
      {
        // Re-reads RopeHook's position each frame, so the return tracks the anchor as it moves.
        hookTransform.position = Vector3.Lerp(currentPos, RopeHook.transform.position, t);
        RopeHook.SetTextureSizes();
      }
      catch
      {
      }
      yield return null;
    }
    if (PhotonViewObject.isMine)
    {
      // Hook.StopSkill deactivates this object, which runs OnDisable.
      HookScript.StopSkill();
    }
  }
}
