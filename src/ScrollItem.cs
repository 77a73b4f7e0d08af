using UnityEngine;

/// <summary>
/// An element of a DynamicScrollView; it goes when its room is no longer listed.
/// </summary>
public class ScrollItem : MonoBehaviour
{
    public void OnRemoveMe()
    {
        Destroy(gameObject);
    }
}
