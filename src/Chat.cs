/*
 * Routes chat input and slash commands over Photon RPCs, and shows received messages in both the
 * pick-screen log and the in-game chat. Outgoing text first goes through CheckMessage, which
 * consumes recognised commands; anything else is sent as a buffered "SendChatMessage" RPC.
 * GetMessageFromChat writes into ChatInGame's texts and stamps LastTimeSettedShortChat, which
 * ChatInGame.Update uses to blank the short line later. The PhotonView is looked up lazily from
 * Picker.MainPlayer, so sending needs the main player to exist.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.General.Helpers;

public class Chat : MonoBehaviour {

    public Picker PickerClass;
    public PhotonView Photon;
    public Text ChatText;
    public InputField InputLine;
    public Button SendButton;
    public ChatInGame GameChat;
    private GameObject _player;
	
	// Update is called once per frame
	void Update () {
        // Send is enabled only while the input holds text.
        SendButton.interactable = InputLine.text != string.Empty;
    }

    /// <summary>
    /// Sends with an empty nick, so receivers take the unnamed branch in GetMessageFromChat.
    /// </summary>
    public void SendTextToChat(string message)
    {
        if (Photon == null && Picker.MainPlayer != null)
            Photon = Picker.MainPlayer.GetComponentInParent<PhotonView>();
        // A recognised command is handled locally and is not broadcast.
        if (CheckMessage(message))
        {
            return;
        }
        // AllBuffered keeps the RPC on the server, so players who join later also receive it.
        Photon.RPC("SendChatMessage", PhotonTargets.AllBuffered, string.Empty, message);
    }

    /// <summary>
    /// Returns true for a known command even when its argument fails to parse, and false for
    /// unknown "/" words, which then go out as ordinary chat. Example: "/setexp abc" sends nothing,
    /// while "/foo" is broadcast.
    /// </summary>
    private bool CheckMessage(string message)
    {
        if(message[0] == '/')
        {
            var splittedCommand = message.Split(' ');
            switch(splittedCommand[0])
            {
                case "/setdamage":
                    {
                        double damage;
                        if(splittedCommand.Length > 1 && double.TryParse(splittedCommand[1], out damage))
                        {
                            // This view's own id is passed as both the first and the last
                            // argument.
                            Photon.RPC("SyncDamage", PhotonTargets.All, Photon.viewID, damage, Photon.viewID);
                        }
                        return true;
                    }
                case "/disconnect":
                    {
                        PhotonNetwork.Disconnect();
                        var connector = GameObject.Find("Photon").GetComponent<PhotonConnector>();
                        connector.ImitateFailed();
                        return true;
                    }
                case "/setexp":
                    {
                        int exp;
                        if (splittedCommand.Length > 1 && int.TryParse(splittedCommand[1], out exp))
                        {
                            Photon.RPC("SetExp", PhotonTargets.All, exp);
                        }
                        return true;
                    }
            }
        }
        return false;
    }

    public void SendMessageToChat()
    {
        if (Photon == null && Picker.MainPlayer != null)
            Photon = Picker.MainPlayer.GetComponentInParent<PhotonView>();
        // The in-game input takes priority; the pick-screen input is read only when the in-game
        // one is empty.
        if (!string.IsNullOrEmpty(GameChat.InputLine.text))
        {
            if (CheckMessage(GameChat.InputLine.text))
            {
                // Input is cleared on both paths, so a command is not sent again.
                GameChat.InputLine.text = string.Empty;
                return;
            }
            Photon.RPC("SendChatMessage", PhotonTargets.AllBuffered, PhotonNetwork.playerName, GameChat.InputLine.text);
            GameChat.InputLine.text = string.Empty;
        }
        else if (!string.IsNullOrEmpty(InputLine.text))
        {
            if (CheckMessage(InputLine.text))
            {
                InputLine.text = string.Empty;
                return;
            }
            Photon.RPC("SendChatMessage", PhotonTargets.AllBuffered, PhotonNetwork.playerName, InputLine.text);
            InputLine.text = string.Empty;
        }
    }

    public void GetMessageFromChat(string nick, string message)
    {
        // The pick-screen log puts the nick on its own line; the game log uses "nick: text"
        // instead.
        ChatText.text += string.Format("\n<color=lime>{0}</color>\n{1}\n", nick, message);
        if (nick != string.Empty)
        {
            GameChat.ChatTextFull.text += string.Format("\n<color=lime>{0}</color>: {1}", nick, message);
            // The short line is replaced rather than appended, so it holds only the latest
            // message.
            GameChat.ChatTextShort.text = string.Format("\n<color=lime>{0}</color>: {1}", nick, message);
        }
        else
        {
            GameChat.ChatTextFull.text += "\n" + message;
            GameChat.ChatTextShort.text = "\n" + message;
        }
        // Restarts the ten-second countdown checked in ChatInGame.Update.
        GameChat.LastTimeSettedShortChat = Time.time;
    }
}
