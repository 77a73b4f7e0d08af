/*
 * Shows the in-game chat either expanded, with input, send button and full log, or collapsed to a
 * short line holding the newest message; Chat.GetMessageFromChat fills that line and this class
 * blanks it after ten seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatInGame : MonoBehaviour {

    public Text ChatTextFull;
    public Text ChatTextShort;
    public InputField InputLine;
    public Button SendButton;
    public Chat PickHeroChat;
    public GameObject SendButtonObject;
    public GameObject ChatTextFullObject;
    public GameObject ChatTextShortObject;
    public GameObject InputLineObject;
    public float LastTimeSettedShortChat;
    private GameObject _player;

    public void Activate()
    {
        // The send button's active state stands for the current mode, and each call flips every
        // part to the opposite mode.
        if (SendButtonObject.activeSelf)
        {
            SendButtonObject.SetActive(false);
            InputLineObject.SetActive(false);
            ChatTextFullObject.SetActive(false);
            ChatTextShortObject.SetActive(true);
        }
        else
        {
            SendButtonObject.SetActive(true);
            InputLineObject.SetActive(true);
            ChatTextFullObject.SetActive(true);
            ChatTextShortObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        SendButton.interactable = InputLine.text != string.Empty;
        // Ten seconds after the stamp the short line is cleared and the stamp is reset, so
        // clearing repeats every ten seconds. Example: a stamp of 12 first clears once the time
        // passes 22.
        if(Time.time > LastTimeSettedShortChat + 10)
        {
            ChatTextShort.text = string.Empty;
            LastTimeSettedShortChat = Time.time;
        }
    }
}
