/*
 * Holds references to a hero model's skill weapons, wrist item, special skill objects and
 * renderers; LightStrikeArray takes SpecialElementForSkill2 as its effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainElements : MonoBehaviour
{
    public GameObject ActiveSkillWeapon01;
    public GameObject ActiveSkillWeapon02;
    public GameObject ActiveSkillWeapon03;
    public GameObject ItemWrist;
    public GameObject SpecialElementForSkill;
    public GameObject SpecialElementForSkill2;
    public GameObject SpecialElementForSkill3;
    public List<Renderer> MaterialsForSkillActive;
}
