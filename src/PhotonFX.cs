/*
 * Handles visual RPCs for a character: the level-up effect, explosion spawns and a slot that holds
 * one-time sync data. SetLevelUp creates the level-up effect once under the controller, hands its
 * fog parts the main renderer, and then calls LevelUp on the characteristics.
 */
using UnityEngine;

public class PhotonFX : MonoBehaviour
{
    public Renderer MainRenderer;
    public PhotonCaster PhotonCaster;

    public GameObject BoomFX;
    public GameObject LvlUpFX;

    public System.Action<Vector3> HookAction;

    public object[] OnSyncData;

    private GameObject _lvlUpFX;

    [PunRPC]
    public void SetLevelUp()
    {
        // The effect object is created only on the first level-up; later calls skip this block but
        // still level up.
        if (_lvlUpFX == null)
        {
            Transform growthFrom = PhotonCaster.MainController.transform;
            _lvlUpFX = Instantiate(LvlUpFX, growthFrom);
            _lvlUpFX.transform.position = growthFrom.position - (growthFrom.up * 4);

            FoggerParts[] fogParts = _lvlUpFX.GetComponentsInChildren<FoggerParts>();

            foreach (FoggerParts fp in fogParts)
            {
                fp.MainRender = MainRenderer;
                fp.enabled = true;
            }

            _lvlUpFX.SetActive(true);
        }

        PhotonCaster.Characteristics.LevelUp();
    }

    [PunRPC]
    void SetBoom(Vector3 position)
    {
        Instantiate(BoomFX, position, Quaternion.identity);
    }

    [PunRPC]
    void SyncOneTimeData(object[] data)
    {
        // Holds the received array until SyncOneTimeDataErase sets it back to null.
        OnSyncData = data;
    }

    [PunRPC]
    public void SyncOneTimeDataErase()
    {
        OnSyncData = null;
    }
}
