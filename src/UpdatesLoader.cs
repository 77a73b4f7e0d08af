/*
 * Fetches news content from a web server when the menu starts and shows it. Three coroutines run
 * side by side. One loads a banner image into two Image components. One shows the news panel when
 * the server answers exactly "Update" for this login. The third reads an optional action that
 * MainUpdateAction carries out when its button is pressed. The login comes from PlayerPrefs
 * "LOGIN", is "NULL" when unset, and is URL-escaped.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq;

public class UpdatesLoader : MonoBehaviour {

    public CoinsPurchaser Purchaser;
    public Image MainWindowUpdateImage;
    public GameObject NewUpdateButton;
    public GameObject NewUpdates;
	public Image NewUpdatesImage;
    public Text NewUpdateButtonDescription;
    public Text NewUpdatesDescription;

    private string _actionCode;
    private string _actionParameter;

	// Use this for initialization
	void Start () {
		StartCoroutine (GetMainImage ());
        StartCoroutine(GetMainUpdate());
        StartCoroutine(GetMainUpdateAction());
	}

	/// <summary>
	/// The image is requested twice; only the second response is used.
	/// </summary>
	IEnumerator GetMainImage() {
        string mainPageUpd_URL = "http://sydario.example/thed2s/news/mainPageUpd.png";
        WWW mainUpdReader = new WWW(mainPageUpd_URL);
        yield return mainUpdReader;
        mainUpdReader.Dispose();
        // The 4x4 texture is a placeholder; LoadImageIntoTexture resizes it to the downloaded
        // image.
        Texture2D tex = new Texture2D(4, 4, TextureFormat.DXT1, false);
		using (WWW www = new  WWW(mainPageUpd_URL))
		{
			yield return www;
            www.LoadImageIntoTexture (tex);
			// A pivot of (0,0) puts the pivot at the lower-left corner; the same sprite is then
			// shared by both images.
			NewUpdatesImage.sprite = Sprite.Create (tex, new Rect(0,0, tex.width, tex.height), new Vector2(0,0));
            MainWindowUpdateImage.sprite = NewUpdatesImage.sprite;
		}
	}

    /// <summary>
    /// Only action code "1" is handled: its parameter is parsed as an integer coin amount and
    /// passed to Purchaser.BuyConsumable. Other codes, including null before the fetch ends, do
    /// nothing.
    /// </summary>
    public void MainUpdateAction()
    {
        switch(_actionCode)
        {
            case "1":
                {
                    var coins = System.Convert.ToInt32(_actionParameter);
                    Purchaser.BuyConsumable(coins);
                    break;
                }
        }
    }

    IEnumerator GetMainUpdateAction()
    {
        string mainUpdAction_URL = "http://sydario.example/thed2s/news/lastUpdateActionInfo.php?login=" + System.Uri.EscapeDataString(PlayerPrefs.GetString("LOGIN", "NULL"));
        WWW mainUpdActionReader = new WWW(mainUpdAction_URL);
        yield return mainUpdActionReader;
        if(mainUpdActionReader.error == null)
        {
            // The reply is a set of records split by ':', each written as "key-value". Example:
            // "A-1:AO-500:DE-text:DR-text" gives code "1" and parameter "500". First throws when
            // any of the four keys is missing, and each value is read only up to its next '-'.
            var updInfo = mainUpdActionReader.text.Split(':');
            var currentAction = updInfo.First(x => x.Split('-')[0] == "A").Split('-');
            var actionParameter = updInfo.First(x => x.Split('-')[0] == "AO").Split('-');
            var description = updInfo.First(x => x.Split('-')[0] == "DE").Split('-');
            var descriptionRu = updInfo.First(x => x.Split('-')[0] == "DR").Split('-');
            // Code "0" means no action, so the button stays hidden.
            if(currentAction[1] != "0")
            {
                _actionCode = currentAction[1];
                _actionParameter = actionParameter[1];
                // Both descriptions go to SetDescriptionLanguage, which returns the one to
                // display.
                NewUpdateButtonDescription.text = LocalizationManager.SetDescriptionLanguage(description[1], descriptionRu[1]);
                NewUpdateButton.SetActive(true);
            }
        }
    }

    IEnumerator GetMainUpdate()
    {
        string hasSawUpd_URL = "http://sydario.example/hasSawUpdate.php?login=" + System.Uri.EscapeDataString(PlayerPrefs.GetString("LOGIN", "NULL"));
        WWW hasSawUpdReader = new WWW(hasSawUpd_URL);
        yield return hasSawUpdReader;
        if(hasSawUpdReader.error == null)
        {
            // Only the exact reply "Update" shows the panel; errors or any other text leave it
            // hidden.
            if(hasSawUpdReader.text == "Update")
            {
                // The description page is chosen by language through SetDescriptionLanguage.
                string mainPageUpd_URL = LocalizationManager.SetDescriptionLanguage("http://sydario.example/thed2s/news/english.php", "http://sydario.example/thed2s/news/russian.php");
                WWW mainUpdDescrReader = new WWW(mainPageUpd_URL);
                yield return mainUpdDescrReader;
                if (mainUpdDescrReader.error == null)
                {
                    NewUpdatesDescription.text =  mainUpdDescrReader.text;
                    NewUpdates.SetActive(true);
                }
            }
        }
    }
}
