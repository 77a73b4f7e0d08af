// The host's part: the prefabs of the match that PhotonNetwork.Instantiate names (the player, the bots,
// the creeps, the projectiles and effects) and the prefab assets that scripts instantiate by reference.
// Each is only objects, names, layers, colliders, components and inspector links; art is a placeholder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Scenes
    {
        /// <summary>The match's scenes and prefabs, registered with this type, so Scenes.Register keeps its list.</summary>
        static Scenes()
        {
            // Registration runs in the static constructor, so it happens before Scenes is first
            // used. Each builder is a closure that is called later by its name.
            SceneManager.Register("benchmark", Benchmark);
            Prefabs.Builders["DefaultPlayer"] = DefaultPlayer;
            // The three bots differ only in name, hero and AI type: LinaBot uses lina, PlayerBot
            // uses ursa and ZeusBot uses zeus.
            Prefabs.Builders["LinaBot"] = () => Bot("LinaBot", "lina", typeof(AILina));
            Prefabs.Builders["PlayerBot"] = () => Bot("PlayerBot", "ursa", typeof(AIUrsa));
            Prefabs.Builders["ZeusBot"] = () => Bot("ZeusBot", "zeus", typeof(AIZeus));
            // This builds twelve creep names: two sides × melee or Range × middle, Top or Bottom.
            // For example, CreepSentRangeTop is sentinel and ranged; the lane reaches Creep only
            // through the name.
            foreach (var side in new[] { "Sent", "Dire" })
                foreach (var range in new[] { "", "Range" })
                    foreach (var lane in new[] { "", "Top", "Bottom" })
                    {
                        // name is declared inside the loop body so each lambda keeps its own
                        // value.
                        var name = "Creep" + side + range + lane;
                        Prefabs.Builders[name] = () => Creep(name, side == "Sent", range == "");
                    }
            // Of the five fireballs, only TowerFireBall is built as a tower's, which changes its
            // speed and its blast.
            Prefabs.Builders["HEROFIREBALLLINA"] = () => FireBall("HEROFIREBALLLINA", false);
            Prefabs.Builders["HEROFIREBALLZEUS"] = () => FireBall("HEROFIREBALLZEUS", false);
            Prefabs.Builders["CreepFireBallSent"] = () => FireBall("CreepFireBallSent", false);
            Prefabs.Builders["CreepFireBallDire"] = () => FireBall("CreepFireBallDire", false);
            Prefabs.Builders["TowerFireBall"] = () => FireBall("TowerFireBall", true);
            Prefabs.Builders["Ursa_FuryswipesFX"] = () =>
            {
                // The Fury Swipes effect is an inactive networked root with one renderer child for
                // the mark.
                var fx = Node("Ursa_FuryswipesFX", null, false);
                With<PhotonView>(fx);
                With<MeshRenderer>(Node("FuryswipesMark", fx.transform));
                return fx;
            };
        }

        // ---- layers: the project's settings ---------------------------------------------

        const int TerrainLayer = 8, UnitsLayer = 9, BodiesLayer = 10, ObstaclesLayer = 11, FogLayer = 12, ProjectilesLayer = 13;

        /// <summary>
        /// Terrain: the ground. Units: what is aimed at, seen and tapped (a unit's DetectRaycasts, a tower's
        /// TowerShower). Bodies: what projectiles, fountains and zones touch (the unit, the tower). Fog: a unit's
        /// FogShower, which its side's vision reports. Zones and fountains sit on Ignore Raycast.
        /// </summary>
        static void Layers()
        {
            LayerMask.Register(TerrainLayer, "Terrain");
            LayerMask.Register(UnitsLayer, "Units");
            LayerMask.Register(BodiesLayer, "Bodies");
            LayerMask.Register(ObstaclesLayer, "Obstacles");
            LayerMask.Register(FogLayer, "Fog");
            LayerMask.Register(ProjectilesLayer, "Projectiles");
            // Across all 32 layers, Fog collides with nothing, while Ignore Raycast (2) and
            // Projectiles collide only with Bodies. The third argument means "ignore", so it is
            // false only for Bodies, which also means projectiles ignore each other.
            for (int layer = 0; layer < 32; layer++)
            {
                Physics.IgnoreLayerCollision(FogLayer, layer);
                Physics.IgnoreLayerCollision(2, layer, layer != BodiesLayer);
                Physics.IgnoreLayerCollision(ProjectilesLayer, layer, layer != BodiesLayer);
            }
        }

        /// <summary>
        /// Builds a bit mask of the given layers. Mask(TerrainLayer) is 1 &lt;&lt; 8 = 256,
        /// Mask(UnitsLayer, ObstaclesLayer) is 512 | 2048 = 2560, and no layers give 0.
        /// </summary>
        static int Mask(params int[] layers) { return layers.Aggregate(0, (m, l) => m | 1 << l); }

        static GameObject Layer(GameObject go, int layer) { go.layer = layer; return go; }

        /// <summary>
        /// Sets the layer and adds a capsule whose center is at half its height, so its base stands
        /// at the object's origin. Height 4 gives center y 2, spanning 0 to 4.
        /// </summary>
        static CapsuleCollider Capsule(GameObject go, int layer, float radius, float height = 4f, bool trigger = false)
        {
            Layer(go, layer);
            return With<CapsuleCollider>(go, c => { c.radius = radius; c.height = height; c.center = new Vector3(0, height / 2, 0); c.isTrigger = trigger; });
        }

        // ---- prefab assets: instantiated by reference ------------------------------------

        static readonly Dictionary<string, GameObject> _assets = new Dictionary<string, GameObject>();
        /// <summary>
        /// The holder for every cached asset; it is recreated if it has been destroyed.
        /// </summary>
        static GameObject _assetHolder;

        /// <summary>
        /// A prefab asset (an object a script clones with Instantiate): active, under an inactive holder that
        /// stands for the project's assets, built once a scene.
        /// </summary>
        static GameObject Asset(string name, Action<GameObject> build, bool ui = false)
        {
            GameObject go;
            // The name alone is the key, so a second call with other arguments gets the first
            // build. Unity's bool check also rejects a destroyed object, which is then built
            // again.
            if (_assets.TryGetValue(name, out go) && go) return go;
            if (!_assetHolder) _assetHolder = Node("PrefabAssets", null, false);
            go = ui ? UI(name, _assetHolder.transform) : Node(name, _assetHolder.transform);
            // build receives the object already parented under the holder, and the result is
            // cached only after build returns.
            build(go);
            _assets[name] = go;
            return go;
        }

        /// <summary>An effect that sounds once and goes after a while.</summary>
        static GameObject Effect(string name, string sound, float timeAlive)
        {
            return Asset(name, go =>
            {
                // With a null sound no AudioSource is added, as for the two blood effects.
                if (sound != null) With<AudioSource>(go, a => a.clip = new AudioClip(sound, 0.5f));
                With<ParticlesAutoDestroyer>(go, p => p.TimeAlive = timeAlive);
            });
        }

        /// <summary>The bar over a unit: a slider with the level (first text) and, for heroes, the name and mana.</summary>
        static GameObject Bar(string name, bool hero)
        {
            return Asset(name, go =>
            {
                With<Slider>(go);
                Label("Level", go.transform);
                // Creep bars stop after the level; hero bars add the nickname and an MB slider.
                if (!hero) return;
                Label("NickName", go.transform);
                With<Slider>(UI("MB", go.transform));
            }, true);
        }

        /// <summary>A UI object: one with a RectTransform.</summary>
        static GameObject UI(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // SetParent with false keeps the local position, rotation and scale rather than the
            // world ones; a null parent leaves the object at the scene root.
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        // ---- units ------------------------------------------------------------------------

        class UnitParts
        {
            public GameObject Root, Body, Npc;
            public PhotonView View;
            public CharacteristicsModel Model;
            public PhotonCaster Caster;
            public PhotonFX Fx;
            public PlayerCharacteristics Characteristics;
            public Controller Controller;
            public AnimatorClass AnimatorClass;
            public Renderer Fog;
            public Transform DetectRaycasts;
        }

        /// <summary>
        /// A unit: the networked root (view, stats, RPCs, effects) and its body, child 0, inactive until it is
        /// placed: the body collider, the fog renderer, the hittable NPC part with DetectRaycasts, the vision,
        /// the obstacle, the bars, the ring, the stun and item effects.
        /// </summary>
        static UnitParts Unit(string rootName, string bodyName, bool isCreep, bool isBot, bool sentinel, bool melee)
        {
            // The root is built inactive, so none of its components start while the unit is being
            // assembled.
            var u = new UnitParts { Root = Node(rootName, null, false) };
            u.View = With<PhotonView>(u.Root);
            With<PhotonTransformView>(u.Root);
            u.Model = With<CharacteristicsModel>(u.Root, m => m.PhotonViewObject = u.View);
            u.Caster = With<PhotonCaster>(u.Root, c =>
            {
                c.PhotonViewObject = u.View;
                // Effect and Asset cache by name, so every unit shares one BloodSmall, BloodBig,
                // BoomFX and LevelUpFX.
                c.BloodPrefabSmall = Effect("BloodSmall", null, 1f);
                c.BloodPrefabBig = Effect("BloodBig", null, 1f);
            });
            u.Fx = With<PhotonFX>(u.Root, f =>
            {
                f.PhotonCaster = u.Caster;
                f.BoomFX = Effect("BoomFX", "boom", 1f);
                f.LvlUpFX = Asset("LevelUpFX", go =>
                {
                    With<MeshRenderer>(go);
                    With<FoggerParts>(go, p => p.enabled = false);
                });
            });

            // The body is the first thing placed under the root, which makes it child 0.
            u.Body = Node(bodyName, u.Root.transform, false);
            Capsule(u.Body, BodiesLayer, 1.5f);
            var fog = Node("FogShower", u.Body.transform);
            u.Fog = With<MeshRenderer>(fog);
            // The fog shower goes on the Fog layer with a 0.5 sphere; per Layers, Fog collides
            // with nothing.
            With<SphereCollider>(Layer(fog, FogLayer), s => s.radius = 0.5f);
            u.Npc = Node("NPC", u.Body.transform);
            With<GeneralNPCScript>(u.Npc, n => n.MainPlayer = u.Body);
            var detect = Node("DetectRaycasts", u.Npc.transform);
            u.DetectRaycasts = detect.transform;
            // DetectRaycasts carries a capsule of radius 1.5 on Units, the collider that
            // FogCoverable is tied to.
            var raycastCollider = Capsule(detect, UnitsLayer, 1.5f);
            With<FogCoverable>(fog, f => f.RaycastCollider = raycastCollider);
            var vision = Node("Vision", u.Body.transform, false);
            With<FieldOfView>(vision, f =>
            {
                // Lane creeps (creep but not bot) see 25. Bots, which also pass isCreep true, and
                // the player see 35.
                f.ViewRadius = isCreep && !isBot ? 25f : 35f;
                // Vision targets Units (512), is blocked by Obstacles (2048), tracks Fog (4096)
                // and looks from DetectRaycasts.
                f.TargetMask = Mask(UnitsLayer);
                f.ObstacleMask = Mask(ObstaclesLayer);
                f.ObjectMask = Mask(FogLayer);
                f.MyTransform = detect.transform;
            });
            var obstacle = Node("Obstacle", u.Body.transform, false);
            With<NavMeshObstacle>(obstacle);

            u.Characteristics = With<PlayerCharacteristics>(u.Body, c =>
            {
                c.Model = u.Model;
                c.GeneralNPC = u.Npc.GetComponent<GeneralNPCScript>();
                c.Vision = vision;
                c.IsCreep = isCreep;
                c.IsBot = isBot;
                c.IsSentinel = sentinel;
                c.IsMelee = melee;
                // Four shared bar assets: hero bars for own and enemy units, and plain bars for
                // own and enemy creeps.
                c.HB = Bar("HB", true);
                c.HBEnemy = Bar("HBEnemy", true);
                c.HBCreep = Bar("HBCreep", false);
                c.HBEnemyCreep = Bar("HBEnemyCreep", false);
            });
            u.Controller = With<Controller>(u.Body, c =>
            {
                c.Characteristics = u.Characteristics;
                c.FireBallPoint = Node("FireBallPoint", u.Body.transform).transform;
                // Fireballs leave from 2 units above the body's origin.
                c.FireBallPoint.localPosition = new Vector3(0, 2, 0);
                c.SelectAlly = Node("SelectAlly", u.Body.transform, false);
                c.SelectEnemy = Node("SelectEnemy", u.Body.transform, false);
                c.StunFX = Node("StunFX", u.Body.transform, false);
                With<StunFX>(c.StunFX);
                // The item effects are listed in this order: healing salve, then clarity.
                c.SFXSet = new List<GameObject> { Node("HealingSalveFX", u.Body.transform, false), Node("ClarityFX", u.Body.transform, false) };
                c.GoldDropPrefab = Asset("GoldDrop", go =>
                {
                    With<TextMesh>(Node("GoldText", go.transform));
                    With<ParticlesAutoDestroyer>(go, p => p.TimeAlive = 1f);
                });
                c.Agent = With<NavMeshAgent>(u.Body);
                c.Obstacle = obstacle;
            });
            // The controller and AnimatorClass refer to each other, so the controller's Animator
            // is set only after the AnimatorClass is made from it.
            u.AnimatorClass = With<AnimatorClass>(u.Body, a => a.MainController = u.Controller);
            u.Controller.Animator = u.AnimatorClass;
            // Experience targets Bodies, 1 << 10 = 1024.
            With<ExpGenerator>(u.Body, e => { e.Characteristics = u.Characteristics; e.TargetMask = Mask(BodiesLayer); });
            With<GUIPlayerMove>(u.Body);
            // The caster was created before the body parts, so its links to the controller, the
            // characteristics and the experience script are filled in now.
            u.Caster.MainController = u.Controller;
            u.Caster.Characteristics = u.Characteristics;
            u.Caster.ExpGeneratorScript = u.Body.GetComponent<ExpGenerator>();
            // Effects render through the fog shower's renderer.
            u.Fx.MainRenderer = u.Fog;
            return u;
        }

        /// <summary>
        /// An animator controller with the states and clips the scripts read: death, stun, skills, the attacks
        /// (each sends Attack at 40 %, at the speed the controller works out; at least two, which the first
        /// swings alternate) and the run (two steps).
        /// </summary>
        static RuntimeAnimatorController Animations(string name, int attacks)
        {
            var states = new List<AnimatorState>
            {
                new AnimatorState(new AnimationClip("Die", 2f)).When("IsDie", true),
                new AnimatorState(new AnimationClip("Stun", 1f)).When("IsStun", true),
                new AnimatorState(new AnimationClip("Skill01", 1.2f)).When("Skill", 1),
                new AnimatorState(new AnimationClip("Skill02", 1.2f)).When("Skill", 2),
                new AnimatorState(new AnimationClip("Ultimate", 1.2f)).When("Skill", -1),
            };
            // There are at least two attack states. Zeus passes 1 and still gets Attack1 and
            // Attack2, while a melee creep passes 3 and gets Attack1 to Attack3; each state is
            // chosen by AttackAnim equal to its number.
            for (int i = 1; i <= Math.Max(2, attacks); i++)
                states.Add(new AnimatorState(new AnimationClip("Attack" + i, 1f, new AnimationEvent("Attack", 0.4f)))
                    .When("IsAttack", true).When("AttackAnim", i).SpeedFrom("AnimationMultiplier"));
            // Run sends Step at a quarter and at three quarters of the clip.
            states.Add(new AnimatorState(new AnimationClip("Run", 1f, new AnimationEvent("Step", 0.25f), new AnimationEvent("Step", 0.75f)))
                .When("IsMove", true).SpeedFrom("AnimationMultiplier"));
            // Idle is added last and has no condition.
            states.Add(new AnimatorState(new AnimationClip("Idle", 2f)));
            return new RuntimeAnimatorController(name, states.ToArray());
        }

        /// <summary>
        /// A one-clip array, and the same clip as a list, for the audio fields.
        /// </summary>
        static AudioClip[] Clips(string name) { return new[] { new AudioClip(name, 0.5f) }; }
        static List<AudioClip> ClipList(string name) { return Clips(name).ToList(); }

        /// <summary>A hero model: animator, footsteps and attack sounds, voice, and the parts the skills show.</summary>
        static GameObject HeroModel(string hero, Transform parent, bool active, UnitParts u)
        {
            var model = Node(hero, parent, active);
            var audio = With<AudioSource>(model);
            // Zeus asks for one attack, so the minimum of two applies; every other hero asks for
            // two.
            With<Animator>(model, a => a.runtimeAnimatorController = Animations(hero, hero == "zeus" ? 1 : 2));
            With<FootSteps>(model, f =>
            {
                f.MainController = u.Controller;
                f.FogShower = u.Fog;
                f.AudioSource = audio;
                // One attack sound kind is set per known hero: Pudge meat, Void and Ursa sword,
                // Lina and Zeus ranged.
                f.IsMeatAttack = hero == "pudge";
                f.IsSwordAttack = hero == "void" || hero == "ursa";
                f.IsRangeAttack = hero == "lina" || hero == "zeus";
                // These clips go into private fields through Set; the ranged clip is per hero,
                // e.g. lina_shot.
                Set(f, "mudClips", Clips("footstep"));
                Set(f, "_attackMeat", Clips("meat_hit"));
                Set(f, "_attackSword", Clips("sword_hit"));
                Set(f, "_attackRange", Clips(hero + "_shot"));
            });
            With<PlayerAudio>(model, p =>
            {
                p.AudioSource = audio;
                p.PhotonObject = u.View;
                // Voice lines are keyed by hero, e.g. lina_spawn, lina_skill1 to lina_skill3 and
                // lina_ultimate.
                p.StartClips = ClipList(hero + "_spawn");
                p.MovingClips = ClipList(hero + "_move");
                p.AttackClips = ClipList(hero + "_attack");
                p.DamageClips = ClipList(hero + "_hurt");
                p.DeathClips = ClipList(hero + "_death");
                p.FSkillClips = ClipList(hero + "_skill1");
                p.SSkillClips = ClipList(hero + "_skill2");
                p.TSkillClips = ClipList(hero + "_skill3");
                p.UltSkillClips = ClipList(hero + "_ultimate");
            });
            With<MainElements>(model, m =>
            {
                // Every skill part is built inactive.
                m.ActiveSkillWeapon01 = Node("ActiveSkillWeapon01", model.transform, false);
                m.ActiveSkillWeapon02 = Node("ActiveSkillWeapon02", model.transform, false);
                m.ActiveSkillWeapon03 = Node("ActiveSkillWeapon03", model.transform, false);
                m.ItemWrist = Node("ItemWrist", model.transform, false);
                m.SpecialElementForSkill = Node("SpecialElementForSkill", model.transform, false);
                m.SpecialElementForSkill2 = Node("SpecialElementForSkill2", model.transform, false);
                m.SpecialElementForSkill3 = Node("SpecialElementForSkill3", model.transform, false);
                m.MaterialsForSkillActive = new List<Renderer>();
            });
            var elements = model.GetComponent<MainElements>();
            if (hero == "lina")
            {
                // Dragon Slave's flame, which the skill sends forward from the hero.
                var flame = Node("DragonFlame", elements.SpecialElementForSkill.transform);
                // The flame sits under the inactive SpecialElementForSkill, with a 0.1 by 2
                // trigger capsule on Projectiles, which per Layers meets only Bodies.
                With<DragonEnemyFinder>(flame, d =>
                {
                    d.PhotonView = u.View;
                    d.PlayerController = u.Controller;
                    d.SpeedOfSizing = 0.05f;
                    d.Collider = Capsule(flame, ProjectilesLayer, 0.1f, 2f, true);
                });
            }
            SkillParts(hero, model, u);
            return model;
        }

        /// <summary>An inspector value of a private [SerializeField] field.</summary>
        static void Set(object target, string field, object value)
        {
            // Searches instance fields, public or not, of the object's own type. GetField returns
            // null for a missing name, and SetValue then throws a NullReferenceException. Private
            // fields declared in a base class are not found this way.
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                .SetValue(target, value);
        }

        /// <summary>The player's hero: playerDefault with the five models under MainParent, one shown when picked.</summary>
        static GameObject DefaultPlayer()
        {
            // The player is neither creep nor bot, and it starts as sentinel and melee.
            var u = Unit("DefaultPlayer", "playerDefault", false, false, true, true);
            u.Root.tag = "Player";
            u.Model.Characteristics = u.Characteristics;
            // The five models go under Models, which GeneralPlayerSettings gets as MainParent; all
            // five are built inactive.
            var models = Node("Models", u.Body.transform);
            var settings = With<GeneralPlayerSettings>(u.Body, s => s.MainParent = models.transform);
            // The caster and the animator class share one settings component.
            u.Caster.PlayerSettings = settings;
            u.AnimatorClass.GeneralPlayerSettings = settings;
            foreach (var hero in new[] { "pudge", "lina", "void", "ursa", "zeus" }) HeroModel(hero, models.transform, false, u);
            With<PlayerMovement>(u.Body, m =>
            {
                m.Characteristics = u.Characteristics;
                m.ControllerScript = u.Controller;
                m.NPCScript = u.Npc.GetComponent<GeneralNPCScript>();
                m.PhotonViewObject = u.View;
                m.ArrowsParticle = Effect("MoveArrows", null, 0.5f);
            });
            return u.Root;
        }

        /// <summary>A bot: a hero model always shown, its AI (which also revives its NPC part) and its skills, cast by the bot.</summary>
        static GameObject Bot(string name, string hero, Type ai)
        {
            // Bots are flagged as both creep and bot, are dire, and are melee only for Ursa.
            var u = Unit(name, "Bot", true, true, false, hero == "ursa");
            u.Model.Characteristics = u.Characteristics;
            var settings = With<GeneralPlayerSettings>(u.Body);
            u.Caster.PlayerSettings = settings;
            u.AnimatorClass.GeneralPlayerSettings = settings;
            // The bot's single model is built active, and its Animator is handed to the
            // AnimatorClass.
            var model = HeroModel(hero, u.Body.transform, true, u);
            u.AnimatorClass.PlayerAnimator = model.GetComponent<Animator>();
            var skills = Node("Skills", u.Body.transform);
            // Select is lazy, so ToList creates every skill on the Skills child before SkillLinks
            // looks them up. BotSkill is set through each skill type's public field.
            SkillLinks(HeroSkills(hero).Select(skill =>
            {
                var s = (MonoBehaviour)skills.AddComponent(skill);
                skill.GetField("BotSkill").SetValue(s, true);
                return s;
            }).ToList());
            var brain = (MonoBehaviour)u.Body.AddComponent(ai);
            // The AI's fields are set by reflection on its type. The masks are cast to LayerMask
            // first because SetValue needs the field's own type, and a boxed int would be
            // rejected.
            ai.GetField("AttackRangeObject").SetValue(brain, u.Npc);
            ai.GetField("ObstacleMask").SetValue(brain, (LayerMask)Mask(ObstaclesLayer));
            ai.GetField("KillMask").SetValue(brain, (LayerMask)Mask(UnitsLayer));
            return u.Root;
        }

        /// <summary>The skill scripts of each hero, in the order of the skill panel's slots.</summary>
        static Type[] HeroSkills(string hero)
        {
            // Slot order is two skills, the passive at index 2, then the ultimate. Any name not
            // listed, zeus included, gets Zeus's skills.
            switch (hero)
            {
                case "pudge": return new[] { typeof(Hook), typeof(Rot), typeof(FHeap), typeof(Dismember) };
                case "ursa": return new[] { typeof(EarthShock), typeof(Overpower), typeof(Furyswipes), typeof(Enrage) };
                case "lina": return new[] { typeof(DragonSlave), typeof(LightStrikeArray), typeof(FierySoul), typeof(LagunaBlade) };
                case "void": return new[] { typeof(TimeWalk), typeof(TimeDilation), typeof(TimeLock), typeof(Chronosphere) };
                default: return new[] { typeof(ArcLightning), typeof(LightningBolt), typeof(StaticField), typeof(ThundergodsWrath) };
            }
        }

        /// <summary>A lane creep; its lane is read from its name (Top, Bottom or the middle).</summary>
        static GameObject Creep(string name, bool sentinel, bool melee)
        {
            var u = Unit(name, "Creep", true, false, sentinel, melee);
            // Melee creeps attack within 15 and ranged creeps within 25; here the masks are
            // assigned as ints directly.
            var ai = With<AISimple>(u.Body, a =>
            {
                a.Characteristics = u.Characteristics;
                a.AttackRangeObject = u.Npc;
                a.AttackRange = melee ? 15f : 25f;
                a.ObstacleMask = Mask(ObstaclesLayer);
                a.KillMask = Mask(UnitsLayer);
            });
            // A new event replaces any previous StartableAction and calls the AI's
            // SetCharacteristics.
            u.Model.StartableAction = new UnityEvent();
            u.Model.StartableAction.AddListener(ai.SetCharacteristics);
            // The model is creep or creep_range, with three attack states for melee and two for
            // ranged.
            var model = Node(melee ? "creep" : "creep_range", u.Body.transform);
            var audio = With<AudioSource>(model);
            u.AnimatorClass.PlayerAnimator = With<Animator>(model, a => a.runtimeAnimatorController = Animations(model.name, melee ? 3 : 2));
            With<FootSteps>(model, f =>
            {
                f.MainController = u.Controller;
                f.FogShower = u.Fog;
                f.AudioSource = audio;
                // Creeps have no meat sound: sword when melee, ranged otherwise.
                f.IsSwordAttack = melee;
                f.IsRangeAttack = !melee;
                Set(f, "mudClips", Clips("creep_step"));
                Set(f, "_attackSword", Clips("creep_hit"));
                Set(f, "_attackRange", Clips("creep_shot"));
            });
            return u.Root;
        }

        /// <summary>A homing fireball: a small trigger that touches bodies, and the blast it leaves.</summary>
        static GameObject FireBall(string name, bool tower)
        {
            var root = Node(name, null, false);
            var view = With<PhotonView>(root);
            // The root sits on Projectiles with a 0.5 trigger sphere, so per Layers it meets only
            // Bodies.
            With<SphereCollider>(Layer(root, ProjectilesLayer), s => { s.radius = 0.5f; s.isTrigger = true; });
            // Tower fireballs move at 20, all others at 15.
            With<FireBall>(root, f => { f.PhotonViewObject = view; f.IsTower = tower; f.SpeedOfMoving = tower ? 20 : 15; });
            // Tower blasts use their own asset and sound; the rest share the BoomFX asset that
            // units also use.
            With<PhotonFX>(root, f => f.BoomFX = tower ? Effect("TowerBoomFX", "tower_boom", 1f) : Effect("BoomFX", "boom", 1f));
            With<MeshRenderer>(Node("Flame", root.transform));
            return root;
        }
    }
}
