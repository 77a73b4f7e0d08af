/*
 * Drives store inventory items and coin purchases. An item code given to SetItemSelf picks a
 * description sprite and marks ad removal (code 1) or styled backgrounds (codes 0 and 2) as
 * purchased. Using a background item writes its index to the USED_MENU_BG preference, and
 * StyledBackground polls that preference every frame to swap the menu sprite. OptionsMenu passes
 * its accept and decline buttons to callbacks the item installs. PurchaseManager turns consumable
 * purchase events into coin or ticket updates on the profile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class IAPInventoryItem: MonoBehaviour {
  public GameObject ItemsPurchase;
  public List < Sprite > DescriptionSprites;
  public Image DescriptionImage;
  public GameObject OptionsMenu;
  private string _itemCode;
  private bool _isUnlocked;
  public void OpenOptionsMenu () {
    // The menu is deactivated first, so the toggle at the end always shows it. Items with no code
    // or with code 1 only close it.
    OptionsMenu.SetActive (false);
    if ((string.IsNullOrEmpty (_itemCode)) || (_itemCode == "1")) {
      return;
    }
    var optionsMenu = OptionsMenu.GetComponent < OptionsMenu > ();
    optionsMenu.ActionAccept = UseItem;
    optionsMenu.ActionDecline = UnUseItem;
    OptionsMenu.SetActive (!OptionsMenu.activeSelf);
  }
  public string GetCode () {
    return _itemCode;
  }
  public void UseItem () {
    // Maps the item code to a background index: code 0 selects background 1 and code 2 selects
    // background 2. Any other code changes nothing but still closes the menu.
    switch (_itemCode) {
      case "0":
        {
          PlayerPrefs.SetInt ("USED_MENU_BG", 1);
        }
        break;
      case "2":
        {
          PlayerPrefs.SetInt ("USED_MENU_BG", 2);
        }
        break;
    }
    OptionsMenu.SetActive (false);
  }
  public void UnUseItem () {
    switch (_itemCode) {
      case "0":
        {
          PlayerPrefs.SetInt ("USED_MENU_BG", 0);
        }
        break;
      case "2":
        {
          PlayerPrefs.SetInt ("USED_MENU_BG", 0);
        }
        break;
    }
    OptionsMenu.SetActive (false);
  }
  private void Update () {
    // Enables the button once a code has been assigned and disables it if the code is cleared. The
    // flag stops GetComponent from running every frame.
    if ((!string.IsNullOrEmpty (_itemCode)) && (!_isUnlocked)) {
      _isUnlocked = true;
      GetComponent < Button > ().interactable = true;
    } else if ((string.IsNullOrEmpty (_itemCode)) && (_isUnlocked)) {
      _isUnlocked = false;
      GetComponent < Button > ().interactable = false;
    }
  }
  public void SetItemSelf (string itemCode) {
    _itemCode = itemCode;
    // The code must parse as an integer inside DescriptionSprites, for example "2" picks the third
    // sprite. Otherwise this throws before the purchase is recorded.
    DescriptionImage.sprite = DescriptionSprites[int.Parse (itemCode)];
    switch (itemCode) {
      case "1":
        {
          ItemsPurchase.GetComponent < AdsRemover > ().SetPurchased ();
          break;
        }
      case "0":
      case "2":
        {
          ItemsPurchase.GetComponent < StyledBackground > ().SetPurchased ();
          break;
        }
    }
  }
}
public class AdsRemover: MonoBehaviour {
  public static bool IsLoaded;
  /// <summary>
  /// Static, so a purchase recorded on any instance can be read through GetPurchased everywhere.
  /// </summary>
  static bool _isPurchased;
  public void SetPurchased () {
    _isPurchased = true;
  }
  public static bool GetPurchased () {
    return _isPurchased;
  }
}
public class StyledBackground: MonoBehaviour {
  public List < Sprite > Backgrounds;
  public Image MainBackground;
  private bool _isPurchased;
  private bool _isActivated;
  private int _lastUsedBG;
  public void SetPurchased () {
    _isPurchased = true;
  }
  private void Update () {
    if (_isPurchased) {
      // Turning off when anothers activated
      if (_isActivated) {
        // When a different background has been chosen, clearing the flag lets the block below
        // apply it in the same frame. For example, last used 1 and preference now 2 leads to
        // Backgrounds[2].
        if ((PlayerPrefs.GetInt ("USED_MENU_BG", 0) > 0) && (PlayerPrefs.GetInt ("USED_MENU_BG", 0) != _lastUsedBG)) {
          _isActivated = false;
        }
      }
      // Turning on if not activated
      if ((PlayerPrefs.GetInt ("USED_MENU_BG", 0) > 0) && (!_isActivated)) {
        _lastUsedBG = PlayerPrefs.GetInt ("USED_MENU_BG");
        _isActivated = true;
        MainBackground.sprite = Backgrounds[PlayerPrefs.GetInt ("USED_MENU_BG")];
      } else if ((PlayerPrefs.GetInt ("USED_MENU_BG", 0) == 0) && (_isActivated)) {
        _lastUsedBG = 0;
        _isActivated = false;
        MainBackground.sprite = Backgrounds[0];
      }
    }
  }
}
public class OptionsMenu: MonoBehaviour {
  public System.Action ActionAccept;
  public System.Action ActionDecline;
  public void Accept () {
    // ActionAccept and ActionDecline must be assigned before these buttons fire, as
    // IAPInventoryItem.OpenOptionsMenu does, because Invoke on a null delegate throws.
    ActionAccept.Invoke ();
  }
  public void Decline () {
    ActionDecline.Invoke ();
  }
}
public class PurchaseManager: MonoBehaviour {
  public UpdateProfile ProfileScript;
  void Start () {
    CoinsPurchaser.OnPurchaseConsumable += PurchaseConsumable;
  }
  private void PurchaseConsumable (PurchaseEventArgs args) {
    int coinsAdd = 0;
    switch (args.purchasedProduct.definition.id) {
      case "550_coins":
        coinsAdd = 550;
        break;
      case "1100_coins":
        coinsAdd = 1100;
        break;
      case "2200_coins":
        coinsAdd = 2200;
        break;
      case "5500_coins":
        coinsAdd = 5000;
        break;
      case "ticket":
        StartCoroutine (ProfileScript.SetTicketInfo (10001));
        var msgTmp = LocalizationManager.SetDescriptionLanguage (
          "Congratulations! Now you are a participant of Winter Cup 2018! Wait for more info about competition" +
          " on http://community.example!",
          "Поздравляем! Теперь вы стали участником Winter Cup 2018! Ожидайте больше информации о соревновании" +
          " на http://community.example!");
        MessageNotify.Instance.ShowMessage ("msg_title_purchase_info", msgTmp, null, string.Empty, true);
        break;
    }
    // Only coin products set a positive amount. The ticket product shows its own message and skips
    // the coin sync and the success message, and unknown product ids do nothing.
    if (coinsAdd > 0) {
      StartCoroutine (ProfileScript.SetCoinsCountSync (coinsAdd));
      MessageNotify.Instance.ShowMessage ("msg_title_purchase_info", "msg_descr_purchase_success", null, string.Empty, false);
    }
  }
}
