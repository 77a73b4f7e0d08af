/*
 * Contract for a pool that creates GameObjects by prefab id and destroys them.
 */
using UnityEngine;

public interface IPunPrefabPool
{
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

    void Destroy(GameObject gameObject);
}
