// The host's part: the benchmark scene (the Mover test): a hero walking the ground under a camera while
// the frame rate is read at each quality level, then posted to the statistics page.
using UnityEngine;
using UnityEngine.AI;

namespace GameStart
{
    public static partial class Scenes
    {
        static void Benchmark()
        {
            Layers();
            With<Camera>(Node("Main Camera"), c => { c.tag = "MainCamera"; c.transform.position = new Vector3(0, 26, 0); c.transform.rotation = Quaternion.Euler(90, -90, 0); });
            With<BoxCollider>(Layer(Node("Terrain"), TerrainLayer), b => { b.size = new Vector3(400, 1, 400); b.center = new Vector3(0, -0.5f, 0); });
            var root = Node("Benchmark", null, false);
            var player = Node("Player", root.transform);
            var destination = Node("Destination", root.transform);
            destination.transform.position = new Vector3(0, 0, 60);
            var canvas = Node("BenchmarkCanvas", root.transform);
            With<Mover>(root, m =>
            {
                m.mainAgent = With<NavMeshAgent>(player);
                m.player = player.transform;
                m.transformDest = destination.transform;
                m.fps = With<FPSDisplay>(canvas);
                m.textObject = Label("textObject", canvas.transform);
                m.testingName = Label("testingName", canvas.transform, "Первый тест. Подождите..");
            });
            root.SetActive(true);
        }
    }
}
