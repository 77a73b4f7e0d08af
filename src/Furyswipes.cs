/*
 * A passive ability that adds stacking damage against enemies. Once the skill is learned,
 * FixedUpdate registers GetAdditionalDynamicDamage with the characteristics. Each call for an
 * enemy on the other side counts one more hit, spawns a networked effect on the first hit, and
 * returns the hit count times FuryDamage plus any bonus Enrage has set. Stacks and their effects
 * are dropped 20 seconds after the last hit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Furyswipes : MonoBehaviour
{
    public bool BotSkill;

    public SkillPicker SkillPickerScript;

    public Button SkillButton;

    public double FuryDamage;

    public double FuryswipesBaseDamage = 10;

    public double AdditionalFuryDamage;


    private Controller _playerController;

    private PlayerCharacteristics _playerCharacteristics;

    /// <summary>
    /// For each enemy, the time of its latest hit and the next multiplier to apply.
    /// </summary>
    private Dictionary<GameObject, KeyValuePair<float, int>> _objectsToHit = new Dictionary<GameObject, KeyValuePair<float, int>>();

    /// <summary>
    /// The networked effect object shown on each stacked enemy.
    /// </summary>
    private Dictionary<GameObject, GameObject> _objToHitFX = new Dictionary<GameObject, GameObject>();

    private int _lastSkillLevel = -1;

    private ulong _lastDamageStamp;

    private void OnEnable()
    {
        if (!BotSkill)
            SkillButton.enabled = false;
    }

    private void SetDefs()
    {
        if (BotSkill)
        {
            _playerController = GetComponentInParent<Controller>();
            _playerCharacteristics = GetComponentInParent<PlayerCharacteristics>();
        }
        else
        {
            if (Picker.MainPlayer == null)
                return;
            _playerController = Picker.MainController;
            _playerCharacteristics = Picker.MainCharacteristics;
        }
    }

    private void Update()
    {
        if (_playerCharacteristics == null)
            return;
        if (!BotSkill)
        {
            // For players, the button component is disabled once the skill is learned and stays
            // non-interactable while it is unlearned.
            SkillButton.enabled = _playerCharacteristics.Model.Skill03Level == -1;
            SkillButton.interactable = _playerCharacteristics.Model.Skill03Level != -1;
        }
        if (_playerCharacteristics.Model.Skill03Level == _lastSkillLevel)
            return;
        _lastSkillLevel = _playerCharacteristics.Model.Skill03Level;
        // Level 0 gives 15, level 3 gives 30.
        FuryDamage = FuryswipesBaseDamage + (_playerCharacteristics.Model.Skill03Level + 1) * 5;
    }

    private void FixedUpdate()
    {
        if (_playerController == null)
        {
            SetDefs();

            if (_playerController == null)
                return;
        }
        if (_playerCharacteristics.Model.Skill03Level >= 0)
        {
            _playerCharacteristics.GetAdditionalDynamicDamage = GetAdditionalDynamicDamage;

            // The timestamp is renewed on every hit, so only enemies left alone for 20 seconds
            // lose their stack.
            List<GameObject> fadedObjects = _objectsToHit.Where(x => Time.time >= x.Value.Key + 20).Select(x => x.Key).ToList();//все враги, с которых пора убрать дебаф

            foreach (var fadedObject in fadedObjects)
            {
                var fx = _objToHitFX[fadedObject];
                if (fx != null)
                {
                    var photonView = fx.GetComponent<PhotonView>();
                    // Only the creator of a networked object may destroy it.
                    if (photonView != null && photonView.isMine)
                        PhotonNetwork.Destroy(photonView);
                }
                _objToHitFX.Remove(fadedObject);
                _objectsToHit.Remove(fadedObject);
            }
        }
        if (SkillPickerScript && SkillPickerScript.PhotonConnectorScript.WaitingForReConnecting) StopSkill();
    }

    private double GetAdditionalDynamicDamage(GameObject enemy)
    {
        var hitCharacteristics = enemy.GetComponentInParent<PlayerCharacteristics>();
        // Returns 0 for non-characters and for units on the caster's own side, so allies never
        // stack.
        if (hitCharacteristics == null || (hitCharacteristics.IsSentinel == _playerCharacteristics.IsSentinel))
            return 0;

        var hitController = enemy.GetComponentInParent<Controller>();
        if (!_objectsToHit.ContainsKey(enemy))
        {
            _objectsToHit.Add(enemy, new KeyValuePair<float, int>(Time.time, 1));

            var fxObject = PhotonNetwork.Instantiate("Ursa_FuryswipesFX",
                               hitCharacteristics.transform.position + hitCharacteristics.transform.up * 6, Quaternion.identity, 0);

            hitController.PhotonViewObject.RPC("SetParent", PhotonTargets.All, fxObject.GetPhotonView().viewID);
            _objToHitFX.Add(enemy, fxObject);
        }

        // A new entry starts at 1, so the first hit returns FuryDamage once and stores 2. For
        // example, the third hit at FuryDamage 15 returns 45 plus the bonus.
        var result = new KeyValuePair<float, int>();
        if (_objectsToHit.TryGetValue(enemy, out result))
            _objectsToHit[enemy] = new KeyValuePair<float, int>(Time.time, result.Value + 1);

        return result.Value * FuryDamage + AdditionalFuryDamage;
    }

    private void StopSkill()
    {
        // Clearing the references makes the next FixedUpdate fetch them again through SetDefs.
        _playerCharacteristics = null;
        _playerController = null;
    }
}
