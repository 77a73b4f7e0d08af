/*
 * Runs the team and hero pick screen and exposes the local player through static fields used
 * across the game. The team choice is stored in the Photon player property "TeamID", with -1 for
 * none, and read back each frame to rebuild the slot buttons and name lists for every player.
 * PickHero publishes the hero, has PhotonConnector create the player object, and announces it with
 * buffered RPCs. OnEnable clears the static player fields before Start runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using Assets.Scripts.General.Helpers;

public class Picker : MonoBehaviour {

    public PhotonView UserPhoton;
	public GameObject PickTeam;
	public Button PlayGame;
	public List<GameObject> BtnSlots;
	public List<Text> Nicknames;
	public List<Text> NotChoosedNicknames;
	public Chat ChatScript;
	public GameObject PickerGUI;
	public GameObject MainGUI;
	/// <summary>
	/// Set to 0 or 1 by SetTeam from the parity of the slot id; -1 before a choice.
	/// </summary>
	public static int TeamIndex = -1;

    public static Camera MainCamera;
    public static GameObject MainPlayer;
    public static Controller MainController;
    public static PlayerCharacteristics MainCharacteristics;
	public Text PickedHero;
	
	/// <summary>
	/// Stays null until PickHero accepts a name; GUIPlayerMove waits for it.
	/// </summary>
	public static string pickedHero;

    private int _settedUserID;
    /// <summary>
    /// Set in Awake so other scripts can reach this instance.
    /// </summary>
    public static Picker PickerScript;

    private void Awake()
    {
        PickerScript = this;
    }

    // Use this for initialization
    public void Start()
    {
        MainCamera = Camera.main;
        // Caps rendering at 60 frames per second.
        Application.targetFrameRate = 60;
        // A player who comes back to a running battle keeps its side.
        if (PhotonConnector.Connector.WaitingForReConnecting)
        {
            // Rejoining hands control to the connector's join handler and skips the property reset
            // below.
            PhotonConnector.Connector.OnJoinedRoom();
            return;
        }
        // A fresh start clears the team choice and publishes the rate from UpdateProfile for the
        // list labels.
        TeamIndex = -1;
        PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "TeamID", TeamIndex, -1);
        PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "Rate", UpdateProfile.Rate, -1);
	}
    private void OnEnable()
	{
        MainPlayer = null;
        MainController = null;
        MainCharacteristics = null;
	}

    // Update is called once per frame
    public void Update () {

        // The lists are rebuilt only while the team panel is visible.
        if (!PickTeam.activeSelf)
            return;
        // Every slot is shown each frame, and slots held by a player are hidden again below.
        foreach (var teamButton in BtnSlots)
        {
            teamButton.SetActive(true);
        }
        foreach (var nickname in Nicknames)
        {
            nickname.text = string.Empty;
        }
        foreach (var nickname in NotChoosedNicknames)
        {
            nickname.text = string.Empty;
        }
        // Players without a team fill NotChoosedNicknames by their position in playerList; the
        // others fill the name at their slot. TeamID values start at 1, so id 4 hides BtnSlots[3]
        // and writes Nicknames[3]. Labels read like "Nick (1200)", with 0 when no rate is set.
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            PhotonPlayer photonPlayer = PhotonNetwork.playerList[i];
            if (!photonPlayer.CustomProperties.ContainsKey("TeamID") ||
                (int)photonPlayer.CustomProperties["TeamID"] == -1)
            {
                string rate = photonPlayer.CustomProperties.ContainsKey("Rate") ? ((int)photonPlayer.CustomProperties["Rate"]).ToString() : "0";
                NotChoosedNicknames[i].text = photonPlayer.NickName + " (" + rate + ")";
            }
            else
            {
                int teamIndex = (int)photonPlayer.CustomProperties["TeamID"];
                BtnSlots[teamIndex - 1].SetActive(false);
                string rate = "0";
                if (photonPlayer.CustomProperties.ContainsKey("Rate"))
                {
                    rate = ((int)photonPlayer.CustomProperties["Rate"]).ToString();
                }
                Nicknames[teamIndex - 1].text = photonPlayer.NickName + " (" + rate + ")";
            }
        }
	}

    /// <summary>
    /// Even ids give team 1 and odd ids team 0, but the raw id, not the team, goes into "TeamID".
    /// Example: id 3 sets TeamIndex 0 and TeamID 3.
    /// </summary>
    public void SetTeam(int id)
    {
        int teamIndex;
        if (id % 2 == 0)
            teamIndex = 1;
        else
            teamIndex = 0;
        TeamIndex = teamIndex;
        PlayGame.interactable = true;
        PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "TeamID", id, -1);
    }

	public void PickHero()
	{
		// Picking is skipped while the label still shows its default caption in either language.
		if(PickedHero.text!= "Герой" && PickedHero.text != "Hero")
		{
			MainGUI.SetActive(true);
			pickedHero = PickedHero.text;
			
			PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "Hero", pickedHero, -1);

            // MainPlayer is used right after this call, so it must be set by then.
            GameObject.Find("Photon").GetComponent<PhotonConnector>().CreatePlayerObject();
            MainPlayer.SetActive(true);
            var music = GameObject.Find("Music");
            if (music)
                music.GetComponent<IngameMusic>().PlaySound("LiningMusic");
            PhotonView view = MainPlayer.GetComponentInParent<PhotonView>();
                if (view.isMine)
                {
                    // Passes the slot id from TeamID; buffering lets late joiners receive it too.
                    view.RPC("RemoveBot", PhotonTargets.AllBuffered, Convert.ToInt32(PhotonNetwork.player.CustomProperties["TeamID"]));
                    view.RPC("SetPlayerActive", PhotonTargets.AllBuffered, view.viewID);
                    // IsSentinel is true for team 0, matching the check in GUIPlayerMove.
                    MainPlayer.GetComponent<PlayerCharacteristics>().IsSentinel = TeamIndex == 0;
					// The team index is sent as a double.
					view.RPC("SyncData", PhotonTargets.AllBuffered, "Team", false, (double)TeamIndex);
                }
		}
	}

	

}
