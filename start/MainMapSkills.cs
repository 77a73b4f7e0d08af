// The host's part: what the heroes' skills look up on a hero model (MainElements and the effect objects
// under it, with their inspector links), the skill scripts' layer masks, and the effect assets they
// instantiate. Only objects, names, layers, colliders, components and links; art is a placeholder.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameStart
{
    public static partial class Scenes
    {
        /// <summary>The layers that the skill scripts search for targets (the panel's skills and the bots').</summary>
        static void SkillMasks(List<MonoBehaviour> skills)
        {
            foreach (var skill in skills)
            {
                var mask = skill.GetType().GetField("TargetMask");
                if (mask != null) mask.SetValue(skill, (LayerMask)Mask(UnitsLayer));
            }
        }

        /// <summary>An effect part of a model: an object with a placeholder renderer, off until a skill shows it.</summary>
        static GameObject Part(string name, Transform parent, bool active = false)
        {
            var go = Node(name, parent, active);
            With<MeshRenderer>(go);
            return go;
        }

        /// <summary>A trigger sphere that touches the units' bodies and that taps and aims pass through.</summary>
        static SphereCollider Area(GameObject go, float radius)
        {
            return With<SphereCollider>(Layer(go, 2), s => { s.radius = radius; s.isTrigger = true; });
        }

        /// <summary>A view that a skill opens for a moment (Lightning Bolt's spot, Thundergod's Wrath's strikes).</summary>
        static FieldOfView SkillVision(GameObject go)
        {
            return With<FieldOfView>(go, f =>
            {
                f.ViewRadius = 10f;
                f.TargetMask = Mask(UnitsLayer);
                f.ObstacleMask = Mask(ObstaclesLayer);
                f.ObjectMask = Mask(FogLayer);
            });
        }

        /// <summary>The parts of one hero model that its four skills switch on, move and read.</summary>
        static void SkillParts(string hero, GameObject model, UnitParts u)
        {
            var m = model.GetComponent<MainElements>();
            var body = u.Body.transform;
            switch (hero)
            {
                case "pudge":
                    // The hook in the hand, the thrown one (it catches the first body it touches) and the chain between.
                    m.ItemWrist.transform.localPosition = m.ActiveSkillWeapon01.transform.localPosition = new Vector3(0, 2, 1);
                    m.ActiveSkillWeapon01.SetActive(true);
                    With<MeshRenderer>(m.ActiveSkillWeapon01);
                    var chain = Node("HookChain", model.transform, false);
                    chain.transform.localPosition = new Vector3(0, 2, 1);
                    var line = With<LineRenderer>(chain);
                    var hookHead = Part("HookHead", m.ActiveSkillWeapon02.transform, true);
                    With<HookMover>(chain, h => { h.ChainMaterial = line; h.HookObject = hookHead; });
                    With<SphereCollider>(Layer(m.ActiveSkillWeapon02, ProjectilesLayer), s => { s.radius = 1f; s.isTrigger = true; });
                    With<HookEnemyFinder>(m.ActiveSkillWeapon02, h =>
                    {
                        h.Parent = u.Body;
                        h.PhotonViewObject = u.View;
                        h.PhotonFXObject = u.Fx;
                        h.RopeHook = chain.GetComponent<HookMover>();
                    });
                    // Flesh Heap's area, always on; Rot's cloud around the hero.
                    Area(m.SpecialElementForSkill, 10f);
                    With<TriggerCallback>(m.SpecialElementForSkill);
                    m.SpecialElementForSkill.SetActive(true);
                    Area(m.SpecialElementForSkill2, 7f);
                    With<MeshRenderer>(m.SpecialElementForSkill2);
                    With<RotCatcher>(m.SpecialElementForSkill2, r => { r.PhotonViewObject = u.View; r.MainPlayer = u.Body; });
                    break;
                case "ursa":
                    With<EarthShockEffect>(m.SpecialElementForSkill2, e =>
                    {
                        e.IsBotSkill = u.Characteristics.IsBot;
                        e.PlayerTransform = body;
                        e.ESInstance = Effect("EarthShockFX", "earth_shock", 1f);
                    });
                    foreach (var fx in new[] { m.SpecialElementForSkill, m.ActiveSkillWeapon01, m.ActiveSkillWeapon02 }) With<MeshRenderer>(fx);
                    break;
                case "lina":
                    // Light Strike Array: the strike at the tapped point, shown for a second; Laguna Blade: the blade and its glow.
                    var strikeFx = Part("LightStrikeArrayFX", m.SpecialElementForSkill2.transform);
                    With<LightStrikeEnemyFinder>(m.SpecialElementForSkill2, l =>
                    {
                        l.PlayerController = u.Controller;
                        l.KillMask = Mask(UnitsLayer);
                        l.LightStrikeArrayFX = strikeFx;
                        l.PhotonViewObject = u.View;
                        l.PhotonFXObject = u.Fx;
                    });
                    With<ParticlesAutoDestroyer>(m.SpecialElementForSkill2, p => { p.IsJustHide = true; p.TimeAlive = 1f; });
                    var blade = Node("LagunaBlade", model.transform);
                    var initial = Node("InitialBlade", blade.transform);
                    With<LongParticle>(initial, l => l.ParticleSystemObject = With<ParticleSystem>(initial, p => { var main = p.main; main.duration = 1f; }));
                    With<BladeCreator>(blade, b =>
                    {
                        b.PhotonViewObject = u.View;
                        b.PhotonFXObject = u.Fx;
                        b.InitialBlade = initial;
                        b.EndlessGlow = Part("EndlessGlow", blade.transform);
                    });
                    break;
                case "void":
                    // Time Walk's trail: copies of itself left along the way, each gone after a while.
                    With<MeshRenderer>(m.SpecialElementForSkill);
                    With<TimeWalkJump>(m.SpecialElementForSkill, t => { t.PhotonViewObject = u.View; t.PhotonFXObject = u.Fx; t.PlayerController = u.Controller; });
                    With<ParticlesAutoDestroyer>(m.SpecialElementForSkill, p => { p.TimeAlive = 0.5f; p.enabled = false; });
                    With<MeshRenderer>(m.SpecialElementForSkill2);
                    var sphere = m.SpecialElementForSkill3;
                    With<ChronosphereKeeper>(sphere, c =>
                    {
                        c.Trigger = Area(sphere, 8f);
                        c.Trigger.enabled = false;
                        c.Particles = With<ParticleSystem>(sphere);
                        c.FreezedPosition = body;
                        c.PhotonFXObject = u.Fx;
                    });
                    break;
                case "zeus":
                    var glow = Node("GlowPoint", model.transform);
                    glow.transform.localPosition = new Vector3(0, 3, 0.5f);
                    var boom = Effect("LightningBoom", "lightning_boom", 1f);
                    With<LineRenderer>(m.SpecialElementForSkill);
                    With<AudioSource>(m.SpecialElementForSkill, a => a.clip = new AudioClip("arc_lightning", 0.5f));
                    With<ArcLightningJump>(m.SpecialElementForSkill, a => { a.GlowPoint = glow; a.EffectLightningBoom = boom; a.PhotonFXObject = u.Fx; });
                    With<BoltEffect>(m.SpecialElementForSkill2, b =>
                    {
                        b.Effect = Part("BoltStrike", m.SpecialElementForSkill2.transform);
                        b.BoltVision = SkillVision(Node("BoltVision", m.SpecialElementForSkill2.transform, false));
                        b.PhotonFXObject = u.Fx;
                        b.PhotonViewObject = u.View;
                    });
                    var wrath = m.SpecialElementForSkill3;
                    With<ThunderEffect>(wrath, t =>
                    {
                        t.PhotonViewObject = u.View;
                        t._offsetRenderers = new List<Renderer> { With<MeshRenderer>(wrath) };
                        t.Effect = Asset("ThunderStrike", go =>
                        {
                            With<MeshRenderer>(go);
                            With<ParticlesAutoDestroyer>(go, p => p.TimeAlive = 1f);
                            SkillVision(Node("StrikeVision", go.transform));
                        });
                    });
                    With<StaticFieldAttack>(Node("StaticField", model.transform), s =>
                    {
                        s.EffectLightningBoom = boom;
                        s.TargetMask = Mask(UnitsLayer);
                        s.PlayerController = u.Controller;
                        s.ThisView = u.View;
                    });
                    break;
            }
        }
    }
}
