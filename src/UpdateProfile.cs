/*
 * Loads and updates the player's server profile. Start copies the stored nickname to Photon and,
 * when the Games text is set, fetches the profile. The colon-separated reply fills the win rate,
 * games, gold, rate, nickname and inventory slots. Other coroutines send coins, tickets, nicknames
 * and purchases, and a successful purchase fetches the profile again. Update refreshes the online
 * player count every 5 s.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UpdateProfile : MonoBehaviour
{
#pragma warning disable 0649

    /// <summary>
    /// Rate from the most recent profile, shared statically.
    /// </summary>
    public static int Rate;

    public List<IAPInventoryItem> InventorySlots;

    public ConnectionCore ConnectionCoreScript;

    public Text RateText;

    public Text GoldCount;

    public Text CounterText;

    public Text Wins;
    public Text Games;

    public Text uiNickname;

    public bool CheckCount;
    private float _lastTimeCheckedCount;

    private IEnumerator _coroutineProfile;

    private void Start()
    {
        // The default "player" also serves GetProfile as the marker for an unset nickname.
        PhotonNetwork.playerName = PlayerPrefs.GetString("Nickname", "player");

        if (uiNickname) uiNickname.text = PhotonNetwork.playerName;
        _lastTimeCheckedCount = Time.time - 5;

        if (Games != null)
        {
            _coroutineProfile = GetProfile();
            StartCoroutine(_coroutineProfile);
        }
    }

    public IEnumerator GetProfile()
    {
        string getPlayerInfo_URL = ConnectionCoreScript.GetPlayerInfo +
                "?login=" + Uri.EscapeDataString(PlayerPrefs.GetString("LOGIN","NULL"));

        WWW profileReader = new WWW(getPlayerInfo_URL);

        yield return profileReader;

        if (profileReader.error == null)
        {
            if (profileReader.text != "None")
            {
                // Field order: 0 wins, 1 games, 2 nickname, 3 gold, 4 inventory codes, 5 rate.
                // Fewer than six fields or a non-numeric value throws and ends the coroutine
                // before AdsRemover.IsLoaded is set.
                string[] data = profileReader.text.Split(':');
                int wins = int.Parse(data[0]);
                int games = int.Parse(data[1]);
                int goldCount = int.Parse(data[3]);
                if (!string.IsNullOrEmpty(data[4]))
                {
                    SetInventory(data[4]);
                }
                int rate = int.Parse(data[5]);
                // An empty server nickname uploads the local one unless it is the default;
                // otherwise the server nickname replaces the local one.
                if (string.IsNullOrEmpty(data[2]))
                {
                    if (PhotonNetwork.playerName != "player")
                    { 
                        SetNickname(PhotonNetwork.playerName);
                    }
                }
                else
                {
                    PlayerPrefs.SetString("Nickname", data[2]);
                    PhotonNetwork.playerName = data[2];     
                    if(uiNickname)uiNickname.text = PhotonNetwork.playerName;
                }
                RateText.text = rate.ToString();
                GoldCount.text = goldCount.ToString();
                Games.text = games.ToString();
                // Example: 7 wins in 20 games shows "35%"; zero games shows "0%".
                Wins.text = (games > 0 ? Convert.ToInt32((Convert.ToDouble(wins) / Convert.ToDouble(games)) * 100) : 0) + "%";
                Rate = rate;
            }
        }

        // Set after any finished request, including errors and a "None" reply.
        AdsRemover.IsLoaded = true;
    }

    public void SetInventory(string inventoryCodes)
    {
        // Codes are '/'-separated and code i goes to slot i. Empty codes leave the slot as it is,
        // and more codes than slots throws.
        var itemCodes = inventoryCodes.Split('/');
        for (var i = 0; i < itemCodes.Length; i++)
        {
            var item = itemCodes[i];
            if (!string.IsNullOrEmpty(item))
                InventorySlots[i].SetItemSelf(item);
        }
    }

    public IEnumerator SetCoinsCountSync(int coinsCount)
    {
        string setCoins_URL = ConnectionCoreScript.SetCoins +
                            "?login=" + Uri.EscapeDataString(PlayerPrefs.GetString("LOGIN", "NULL")) + "&coinsCount=" + coinsCount + "&purchaseTime=" + DateTime.Now;

        WWW coinsReader = new WWW(setCoins_URL);

        yield return coinsReader;

        if (coinsReader.error == null)
        {
            if (!string.IsNullOrEmpty(coinsReader.text))
            {
                // The reply text is shown directly as the gold amount.
                GoldCount.text = coinsReader.text;
            }
        }
    }


    public IEnumerator SetTicketInfo(int ticketId)
    {
        string setTicket_URL = "http://store.example/purchaseTicket.php" +
                            "?login=" + Uri.EscapeDataString(PlayerPrefs.GetString("LOGIN", "NULL")) + "&ticketInfo=" + ticketId + "&purchaseTime=" + DateTime.Now;

        WWW ticketReader = new WWW(setTicket_URL);

        yield return ticketReader;
    }

    public IEnumerator SetNicknameSync(string nickname)
    {
        string setNickname_URL = ConnectionCoreScript.SetNickname +
                            "?login=" + Uri.EscapeDataString(PlayerPrefs.GetString("LOGIN", "NULL")) + "&nickname=" + Uri.EscapeDataString(nickname);

        WWW nicknameReader = new WWW(setNickname_URL);

        yield return nicknameReader;
    }

    public void SetNickname(string nick)
    {
        PlayerPrefs.SetString("Nickname", nick);
        PhotonNetwork.playerName = nick;
        StartCoroutine(SetNicknameSync(nick));
    }

    public void PurchaseItem(string itemIndex)
    {
        // Fixed prices for codes "0", "1" and "2"; any other code gets price "0".
        string purchaseCost = "0";
        switch (itemIndex)
        {
            case "0":
                purchaseCost = "550";
                break;
            case "1":
                purchaseCost = "4400";
                break;
            case "2":
                purchaseCost = "350";
                break;
        }

        // Owning the item already shows a decline message and sends no request.
        if (InventorySlots.Any(slot => slot.GetCode() == itemIndex))
        {
            MessageNotify.Instance.ShowMessage("msg_title_purchase_info", "msg_descr_purchase_decline");
            return;
        }

        StartCoroutine(PurchaseAnItem(itemIndex, purchaseCost));
    }

    private IEnumerator PurchaseAnItem(string itemIndex, string price)
    {
        string purchaseItem_URL = ConnectionCoreScript.PurchaseItem +
                                "?login=" + Uri.EscapeDataString(PlayerPrefs.GetString("LOGIN", "NULL")) + "&itemID=" + itemIndex + "&price=" + price;

        WWW purchaseReader = new WWW(purchaseItem_URL);

        yield return purchaseReader;

        if (purchaseReader.error == null)
        {
            if (!string.IsNullOrEmpty(purchaseReader.text))
            {
                // "NO_COINS" shows the price through the description's {0}. Replies other than
                // this and "SUCCESS" show nothing.
                if (purchaseReader.text == "NO_COINS")
                {
                    MessageNotify.Instance.ShowMessage("msg_title_purchase_info", "msg_descr_purchase_nocoins", null, price);
                }
                else
                if (purchaseReader.text == "SUCCESS")
                {
                    StartCoroutine(GetProfile());
                    MessageNotify.Instance.ShowMessage("msg_title_purchase_info", "msg_descr_purchase_successItem");
                }
            }
        }
    }

    private void Update()
    {
        // The count shown is one less than Photon's, never below 0 (5 shows 4). The back-dated
        // start time makes the first check immediate.
        if (Time.time >= _lastTimeCheckedCount + 5.0f && PhotonNetwork.connected)
        {
            var count = PhotonNetwork.countOfPlayers;
            if (count > 0)
                count--;
            CounterText.text = count.ToString();
            _lastTimeCheckedCount = Time.time;
        }
    }
}
