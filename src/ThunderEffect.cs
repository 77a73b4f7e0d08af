/*
 * Damage and visual pass of the ultimate. On its first physics step after being enabled, it
 * gathers Controllers from the ZeroPointPlayers-tagged object and from BotSent and BotDire. It
 * hits each living enemy that is not a creep, or is a bot, and flashes the world light. It then
 * scrolls the listed renderers' textures, restores the light after 0.5 s and disables itself after
 * 4 s, which resets it for the next enable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.General;

public class ThunderEffect : MonoBehaviour
{
    public List<Renderer> _offsetRenderers;

    public GameObject Effect;

    public PhotonView PhotonViewObject;

    private bool _isStartedEffect;
    private Vector3 _movingVector;
    private float _startedTime;

    private Light _globalLight;
    private float _lastLightIntensity;
    public Controller PlayerController;
	private Vector2 _offset;
	private void OnEnable()
	{
        // Snaps to the caster's position each time the object is enabled.
        PlayerController = PhotonViewObject.GetComponentInChildren<Controller>();
        transform.position = PlayerController.transform.position;
        _offset = new Vector2(0,0);
    }

    void FixedUpdate()
    {
        if (!_isStartedEffect)
        {
            GameObject BotSent = GameObject.Find("BotSent");
            GameObject BotDire = GameObject.Find("BotDire");

            GameObject heroes = GameObject.FindGameObjectWithTag("ZeroPointPlayers");
            var units = heroes.GetComponentsInChildren<Controller>().ToList();
            var sentinelBots = BotSent.GetComponentsInChildren<Controller>().ToList();
            var direBots = BotDire.GetComponentsInChildren<Controller>().ToList();

            units.AddRange(sentinelBots);
            units.AddRange(direBots);

            for (int i = 0; i < units.Count; i++)
            {
                var item = units[i];

                if (item.Characteristics.IsSentinel != PlayerController.Characteristics.IsSentinel && !item.IsDie)
                {

                    // Creeps are skipped unless they are bots.
                    if (!item.Characteristics.IsCreep || item.Characteristics.IsBot)
                    {
                        if (PhotonViewObject.isMine)
                        {
                            // Level 0 deals 225 and level 2 deals 425; only the owner sends this,
                            // but every client spawns the hit effect.
                            double damage = 225 + (PlayerController.Characteristics.Model.UltimateLevel) * 100;

                            item.PhotonViewObject.RPC("SyncDamage", PhotonTargets.AllBuffered, item.PhotonViewObject.viewID, damage, PlayerController.PhotonViewObject.viewID);
                        }

                        var hitEffect = Instantiate(Effect);
                        hitEffect.transform.SetParent(item.transform);
                        hitEffect.transform.localPosition = Vector3.up * 3.0f;
                        hitEffect.SetActive(true);

                        var fow = hitEffect.GetComponentInChildren<FieldOfView>();
                        fow.RenderVision();
                    }
                }
            }

            _globalLight = GameObject.Find("WorldLight").GetComponent<Light>();
            _lastLightIntensity = _globalLight.intensity;
            // The previous intensity is kept so it can be restored after the flash and in
            // OnDisable.
            _globalLight.intensity = 5;

            _isStartedEffect = true;

            _startedTime = Time.time;
        }

        //Если произошел скилл, то визуалка скила 
        if (!_isStartedEffect)
            return;



        foreach (var item in _offsetRenderers)
        {
            // The offset is shared, so each renderer gets the next value; with two renderers it
            // moves 0.05 per step.
            _offset = new Vector2(0, _offset.y - 0.025f);


            item.material.SetTextureOffset("_MainTex", _offset);
        }

        if (Time.time >= _startedTime + 0.5f)
            _globalLight.intensity = _lastLightIntensity;

        if (Time.time >= _startedTime + 4.0f)
        {

            // Clearing the flag before disabling makes the next enable run the damage pass again.
            _isStartedEffect = false;
            gameObject.SetActive(false);

        }
    }

	private void OnDisable()
	{
        _globalLight.intensity = _lastLightIntensity;
	}
}
