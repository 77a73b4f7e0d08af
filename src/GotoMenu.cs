/*
 * Switches from the game camera to the menu camera, shows the loading screen if one is assigned,
 * and then asks the ConnectionCore to enter the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class GotoMenu : MonoBehaviour
{
    public Canvas GUICanvas;
    public GameObject LoadScreen;
    public GameObject MenuCamera;

    public ConnectionCore connectionCore;

    void Start()
    {
    }

    void Update()
    {
    }

    public void StartMenu()
    {
        if (MenuCamera)
        {
            MenuCamera.SetActive(true);
        }

        Picker.MainCamera.gameObject.SetActive(false);

        if (LoadScreen)
        {
            LoadScreen.SetActive(true);
        }

        connectionCore.EnterMenu();
    }
}
