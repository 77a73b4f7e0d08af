// The host's part: the objects of mainMap, wired as its scripts expect: the ground, the bases, towers,
// fountains, spawners and lane points of both sides, the managers, the camera and the music. The GUI is in
// MainMapGui.cs, the prefabs in MainMapPrefabs.cs. Sentinel holds the left (−z) side, Dire the right (+z);
// the three lanes run along z at x = −30 (top), 0 (middle) and 30 (bottom).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameStart
{
    public static partial class Scenes
    {
        static readonly List<GameObject> _sceneRoots = new List<GameObject>();

        /// <summary>A root of the scene, built inactive and woken with the others once the scene is whole, as a scene file loads.</summary>
        static GameObject SceneRoot(string name, float x = 0, float z = 0)
        {
            var go = Node(name, null, false);
            go.transform.position = new Vector3(x, 0, z);
            _sceneRoots.Add(go);
            return go;
        }

        static void MainMap()
        {
            Layers();
            _sceneRoots.Clear();
            var managers = SceneRoot("Managers");
            With<LocalizationManager>(managers);
            With<StartupManager>(managers, s => s.IsGame = true);
            var connection = With<ConnectionCore>(managers);
            With<EventSystem>(SceneRoot("EventSystem"));
            With<Light>(SceneRoot("WorldLight"));
            var terrain = Layer(SceneRoot("Terrain"), TerrainLayer);
            With<BoxCollider>(terrain, b => { b.size = new Vector3(400, 1, 400); b.center = new Vector3(0, -0.5f, 0); });

            SceneRoot("ZeroPointPlayers").tag = "ZeroPointPlayers";
            var creepsZero = SceneRoot("ZeroPointCreeps");
            creepsZero.tag = "ZeroPointCreeps";
            Node("BotSent", creepsZero.transform);
            Node("BotDire", creepsZero.transform);

            var gui = MainMapGui(connection);
            Side(true, gui);
            Side(false, gui);
            With<FOGTransmitter>(SceneRoot("FOGObjectsTransmitter"));
            gui.Skills.PhotonConnectorScript = With<PhotonConnector>(SceneRoot("Photon"), p => p.MainGUI = gui.MainGUI);
            var music = SceneRoot("Music");
            With<IngameMusic>(music, m =>
            {
                m.AudioSource = With<AudioSource>(music);
                m.PickHeroMusic = new AudioClip("pick_hero_music", 120);
                m.LiningMusic = new AudioClip("lane_music", 180);
            });

            var camera = SceneRoot("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 26, 0);
            camera.transform.rotation = Quaternion.Euler(90, -90, 0);
            With<Camera>(camera);
            With<TouchCameraMove>(camera, t =>
            {
                t.JoystickScript = gui.Joystick;
                t.HitMask = Mask(UnitsLayer);
                t.CameraSpeed = 5;
            });

            foreach (var root in _sceneRoots) root.SetActive(true);
        }

        /// <summary>One side: its fountain and spawn, its bot and creep spawners, lane points, towers, base and AI zones.</summary>
        static void Side(bool sentinel, MatchGui gui)
        {
            string own = sentinel ? "Sent" : "Dire", other = sentinel ? "Dire" : "Sent";
            float side = sentinel ? -1 : 1;
            var spawn = SceneRoot("Spawn" + own, 0, 105 * side);
            spawn.tag = "Spawn" + own;
            With<ReSpawn>(spawn, r => { r.IsPlayerSpawn = true; r.IsDire = !sentinel; r.RespawnTimeText = gui.RespawnTime; });
            var healer = Layer(SceneRoot("Healer" + own, 0, 105 * side), 2);
            With<SphereCollider>(healer, s => { s.radius = 8; s.isTrigger = true; });
            With<ReSpawnHealer>(healer, h => h.IsSentinel = sentinel);
            Node("Ground_pulse", healer.transform);
            With<ReSpawn>(SceneRoot(sentinel ? "BotSpawnerSent" : "BotSpawner", 5, 100 * side), r => { r.IsBotSpawn = true; r.IsDire = !sentinel; });

            var lanes = new[] { "", "Top", "Bottom" };
            var laneX = new[] { 0f, -30f, 30f };
            for (int lane = 0; lane < 3; lane++)
            {
                // Creeps of this side start where the other side's long way ends, and take the lane's own point then the far one.
                var spawner = SceneRoot("FinishPoint" + other + "Long" + lanes[lane], laneX[lane], 85 * side);
                With<ReSpawn>(spawner, r => { r.IsCreepSpawn = true; r.IsDire = !sentinel; r.LineNumber = lane; });
                SceneRoot("FinishPoint" + own + lanes[lane], laneX[lane], 80 * side);
                Tower("Tower" + own + (lane == 0 ? "Mid" : lanes[lane]), sentinel, false, laneX[lane], 45 * side);
            }
            Tower("Base" + own, sentinel, true, 0, 90 * side);

            SceneRoot("AI_SAFE_ZONE_" + own.ToUpper(), 0, 55 * side);
            Zone("AI_DETECT_PLAYERS_" + own.ToUpper(), sentinel, 0, 20 * side, new Vector3(80, 4, 40));
            // The zone under this side's mid tower counts the other side's creeps there: a bot of theirs may go in behind them.
            Zone("AI_DETECT_PLAYERS_TOWER_" + own.ToUpper(), !sentinel, 0, 45 * side, new Vector3(30, 4, 30));
        }

        static void Zone(string name, bool sentinel, float x, float z, Vector3 size)
        {
            var zone = Layer(SceneRoot(name, x, z), 2);
            With<BoxCollider>(zone, b => { b.size = size; b.isTrigger = true; });
            With<TriggerZone>(zone, t => { t.IsSentinel = sentinel; t.MinHPMultiBlocker = 0.3; t._enemyCharacteristics = new List<PlayerCharacteristics>(); });
        }

        /// <summary>A tower or a base: its view, body and TowerShower (what is aimed at), model, ring, muzzle and health bar.</summary>
        static void Tower(string name, bool sentinel, bool isBase, float x, float z)
        {
            var root = SceneRoot(name, x, z);
            var view = With<PhotonView>(root);
            Capsule(root, BodiesLayer, 2.5f, 8f);
            Capsule(Node("TowerShower", root.transform), UnitsLayer, 2.5f, 8f);
            var model = Node("Model", root.transform);
            With<MeshRenderer>(model);
            var selection = Node("Selection", root.transform, false);
            With<MeshRenderer>(selection);
            var muzzle = Node("FireBallPoint", root.transform);
            muzzle.transform.localPosition = new Vector3(0, 6, 0);
            var bar = With<UnityEngine.UI.Slider>(UI("HealthBar", root.transform));
            With<Tower>(root, t =>
            {
                t.PhotonViewObject = view;
                t.IsSentinel = sentinel;
                t.IsBase = isBase;
                t.HealthMax = t.Health = isBase ? 2000 : 1300;
                t.AttackRange = 400;
                t.Level = isBase ? 1 : 0;
                t.TargetMask = Mask(UnitsLayer);
                t.FireBallPoint = muzzle.transform;
                t.Selection = selection;
                t.Model = model;
                t.HealthBar = bar;
                bar.maxValue = (float)t.Health;
                bar.value = (float)t.Health;
            });
        }
    }
}
