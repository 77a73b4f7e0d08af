using System.Linq;
using UnityEngine.UI;

/// <summary>
/// Returns the first active toggle, or null when none is on.
/// </summary>
public static class ToggleGroupExtension
{
    // get the first toggle of the group that is on, or null
    public static Toggle GetActive(this ToggleGroup aGroup)
    {
        return aGroup.ActiveToggles().FirstOrDefault();
    }
}
