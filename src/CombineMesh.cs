/*
 * At startup, merges every child mesh into one mesh on this object and hides the source objects.
 * GetComponentsInChildren also returns this object's own filter, so its own mesh is included.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CombineMesh : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        var filters = GetComponentsInChildren<MeshFilter>();
        var combine = new CombineInstance[filters.Length];

        for (var i = 0; i < filters.Length; i++)
        {
            combine[i].mesh = filters[i].sharedMesh;
            // Each part keeps its world-space placement in the merged mesh.
            combine[i].transform = filters[i].transform.localToWorldMatrix;
            filters[i].gameObject.active = false;
        }

        transform.GetComponent<MeshFilter>().mesh = new Mesh();
        transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
        // The loop also deactivates this object, so it is switched back on here to show the merged
        // mesh.
        transform.gameObject.active = true;
    }
}
