using UnityEngine;

/// <summary>
/// A skill slot's drag-and-drop targeting: on for a skill that is aimed at a unit or a point.
/// </summary>
public class SkillsDnDManager : MonoBehaviour
{
    public bool IsDnDEnabled;
}
