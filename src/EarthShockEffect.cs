/*
 * Each time this is enabled, it spawns one copy of ESInstance at the player (shifted down four
 * units unless a bot cast it), detaches the copy, activates it and then switches itself off.
 */
using UnityEngine;

public class EarthShockEffect : MonoBehaviour
{
    public bool IsBotSkill;

    public Transform PlayerTransform;

    public GameObject ESInstance;

    private void OnEnable()
    {
        var instObj = Instantiate(ESInstance);
        instObj.transform.SetParent(PlayerTransform);
        instObj.transform.localPosition = Vector3.zero - (IsBotSkill ? Vector3.zero : PlayerTransform.up * 4);
        instObj.transform.SetParent(null);
        instObj.SetActive(true);
        gameObject.SetActive(false);
    }
}
