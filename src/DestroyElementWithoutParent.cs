using UnityEngine;

/// <summary>
/// Removes this object once it has no parent or its parent is inactive. This is checked every
/// physics step.
/// </summary>
public class DestroyElementWithoutParent : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void FixedUpdate()
    {
        if (!transform.parent || transform.parent && !transform.parent.gameObject.activeSelf)
        {
            Destroy(gameObject);
        }
    }
}
