/*
 * Runs on every client. When the owner's SpecialAttackUseStamp for this view rises above the last
 * value seen, it hits each living enemy hero within the radius. Every client shows the effect, but
 * only the owner sends damage.
 */
using UnityEngine;
using Assets.Scripts.General;

public class StaticFieldAttack : MonoBehaviour
{
    public GameObject EffectLightningBoom;
    public LayerMask TargetMask;

    public Controller PlayerController;

    public PhotonView ThisView;

    /// <summary>
    /// Starts at 0, so the first stamp of 1 triggers.
    /// </summary>
    private int _lastUsedStamp;
    void FixedUpdate()
    {
        var useStamp = Assets.Scripts.General.Helpers.PhotonHelper.GetCustomPropertyOrDefault(ThisView.owner, "SpecialAttackUseStamp", -1, ThisView.viewID);

        if (useStamp != -1 && useStamp > _lastUsedStamp)
        {
            _lastUsedStamp = useStamp;
            float radius = 18.461538f;

            Collider[] targets = Physics.OverlapSphere(PlayerController.transform.position, radius, TargetMask);

            foreach (var target in targets)
            {
                if (target.name == "TowerShower")
                    continue;

                var hero = target.GetComponentInParent<Controller>();

                if (hero == null)
                    continue;

                if (hero.Characteristics.IsSentinel != PlayerController.Characteristics.IsSentinel && !hero.IsDie)
                {
                    GameObject boomEffect = Instantiate(EffectLightningBoom);
                    boomEffect.transform.SetParent(hero.transform);
                    // Placed 1.5 units above the hero and moved with it as a child.
                    boomEffect.transform.localPosition = Vector3.up * 1.5f;

                    if (ThisView.isMine)
                    {
                        // The share is 4% plus 2% per level, so level 0 gives 4% and level 3 gives
                        // 10%; 10% of 800 current health deals 80.
                        float healthShare = 4 + (PlayerController.Characteristics.Model.Skill03Level) * 2;
                        healthShare *= 0.01f;
                        double damage = hero.Characteristics.Model.HealthCurrent * healthShare;
                        var photonView = hero.PhotonViewObject;
                        photonView.RPC("SyncDamage", PhotonTargets.AllBuffered, photonView.viewID, damage,
                            PlayerController.PhotonViewObject.viewID);
                    }
                }
            }
        }
    }

}
