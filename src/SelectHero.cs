/*
 * Shows the hero selection canvas after a successful login; choosing a hero shows the loading
 * screen and asks the ConnectionCore to enter a room.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectHero : MonoBehaviour
{
    public Canvas SelectHeroCanvas;

    public ConnectionCore connectionCore;

    public GameObject LoadScreen;

    public void LoadSetter()
    {
        if (connectionCore.SuccessLogin)
        {
            SelectHeroCanvas.enabled = true;
        }
    }

    public void Select(string heroName)
    {
        LoadScreen.SetActive(true);

        connectionCore.EnterRoom();
    }
}
