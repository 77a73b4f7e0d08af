// The host's part: the prefabs that PhotonNetwork.Instantiate names, built in code. Each builder
// returns its object inactive; Photon gives it its view ids, then activates it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameStart
{
    public class Prefabs : IPunPrefabPool
    {
        public static readonly Dictionary<string, Func<GameObject>> Builders = new Dictionary<string, Func<GameObject>>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            Func<GameObject> build;
            if (!Builders.TryGetValue(prefabId, out build))
            {
                Debug.LogError("no prefab named " + prefabId);
                return null;
            }
            var go = build();
            go.transform.position = position;
            go.transform.rotation = rotation;
            return go;
        }

        public void Destroy(GameObject gameObject)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
