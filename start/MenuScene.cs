// The host's part: the objects of menuScene, wired as its scripts expect. Art is a blank placeholder.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Scenes
    {
        /// <summary>
        /// The build order matters. StyledBackground needs the background image built earlier, and
        /// PurchaseManager needs the profile. settings.MainWindow and PrivateRoomWindow are set
        /// before Matchmaking reads them, and the bar buttons must exist before it is passed their
        /// GameObject.Find lookups.
        /// </summary>
        static void MenuScene()
        {
            var managers = Node("Managers");
            With<LocalizationManager>(managers);
            With<StartupManager>(managers, s => s.IsMainMenu = true);
            var connection = With<ConnectionCore>(managers);
            var purchaser = With<CoinsPurchaser>(managers);
            // Both ad objects share one appId. The banner sets adUnitId, and the interstitial sets
            // adUnitInterstitialId plus IsInterstitial.
            With<Ads>(Node("BannerAds"), a => { a.appId = "menu-app"; a.adUnitId = "menu-banner"; });
            With<Ads>(Node("InterstitialAds"), a => { a.appId = "menu-app"; a.adUnitInterstitialId = "menu-interstitial"; a.IsInterstitial = true; });
            var music = With<AudioSource>(Node("MainMenuMusic"), a => { a.clip = new AudioClip("menu_music"); a.loop = true; });

            var canvas = Canvas("MenuCanvas").transform;
            var background = With<Image>(Node("MainBackground", canvas), i => i.sprite = Placeholder("menu_background"));

            // The profile: always on screen, above the windows.
            var profile = With<UpdateProfile>(Node("Profile", canvas), p => p.ConnectionCoreScript = connection);
            // PurchaseManager goes on the shared managers object only now, because it needs the
            // profile created on the line above.
            With<PurchaseManager>(managers, m => m.ProfileScript = profile);
            Localized("NicknameLabel", profile.transform, "nickname_label");
            profile.uiNickname = Label("uiNickname", profile.transform);
            var nicknameField = Field("NicknameField", profile.transform, null);
            // The lambda reads nicknameField.text when clicked, so it sends whatever has been
            // typed by then.
            Button("SetNickname", profile.transform, () => profile.SetNickname(nicknameField.text), "set_nickname");
            Localized("WinsLabel", profile.transform, "wins_label");
            profile.Wins = Label("Wins", profile.transform);
            Localized("GamesLabel", profile.transform, "games_label");
            profile.Games = Label("Games", profile.transform);
            Localized("GoldLabel", profile.transform, "gold_label");
            profile.GoldCount = Label("GoldCount", profile.transform);
            Localized("RateLabel", profile.transform, "rate_label");
            profile.RateText = Label("RateText", profile.transform);
            Localized("CounterLabel", profile.transform, "players_online");
            profile.CounterText = Label("CounterText", profile.transform, "0");

            // The owned items: three slots, each opening the use / stop using menu.
            var items = Node("ItemsPurchase", profile.transform);
            With<AdsRemover>(items);
            With<StyledBackground>(items, s =>
            {
                s.MainBackground = background;
                // The first entry is the sprite the background starts with, so index 0 gives back
                // the starting art.
                s.Backgrounds = new List<Sprite> { background.sprite, Placeholder("background_1"), Placeholder("background_2") };
            });
            var optionsMenu = Node("OptionsMenu", canvas, false);
            var options = With<OptionsMenu>(optionsMenu);
            Button("Accept", optionsMenu.transform, options.Accept, "use_item");
            Button("Decline", optionsMenu.transform, options.Decline, "stop_using_item");
            // The art order matches the store buttons below: index 0 background_1, 1 no_ads, 2
            // background_2. All three slots share this one list instance.
            var itemArt = new List<Sprite> { Placeholder("item_background_1"), Placeholder("item_no_ads"), Placeholder("item_background_2") };
            profile.InventorySlots = new List<IAPInventoryItem>();
            // Each slot starts non-interactable, opens OptionsMenu when clicked, and is added to
            // profile.InventorySlots in index order 0 to 2.
            for (int i = 0; i < 3; i++)
            {
                var slot = Button("InventorySlot" + i, items.transform, null);
                slot.interactable = false;
                var item = With<IAPInventoryItem>(slot.gameObject, s =>
                {
                    s.ItemsPurchase = items;
                    s.DescriptionSprites = itemArt;
                    s.DescriptionImage = With<Image>(Node("DescriptionImage", slot.transform));
                    s.OptionsMenu = optionsMenu;
                });
                slot.onClick.AddListener(item.OpenOptionsMenu);
                profile.InventorySlots.Add(item);
            }

            // The windows, and the bar that opens and closes them.
            var settings = With<SettingsOpen>(Node("Settings", canvas), s => s.MainMenuMusic = music);
            var bar = Node("MenuBar", canvas).transform;
            Button("OpenSettings", bar, settings.OpenSettings, "settings_button");
            Button("OpenStoreWindow", bar, settings.OpenStoreWindow, "store_button");
            Button("OpenPurchaseCoinsWindow", bar, settings.OpenPurchaseCoinsWindow, "coins_button");
            Button("OpenGameSettingsWindow", bar, settings.OpenGameSettingsWindow, "game_type_button");
            Button("PrivateLobbyOpen", bar, settings.PrivateLobbyOpen, "private_rooms_button");

            // The chained assignment stores the window in settings and keeps a local handle for
            // the children below.
            var main = settings.MainWindow = Node("MainWindow", canvas);
            var updates = With<UpdatesLoader>(main, u => u.Purchaser = purchaser);
            updates.MainWindowUpdateImage = With<Image>(Node("MainWindowUpdateImage", main.transform));
            // The field holds the GameObject rather than the Button. It is hidden right after
            // creation, and its description label is its child.
            updates.NewUpdateButton = Button("NewUpdateButton", main.transform, updates.MainUpdateAction).gameObject;
            updates.NewUpdateButton.SetActive(false);
            updates.NewUpdateButtonDescription = Label("NewUpdateButtonDescription", updates.NewUpdateButton.transform);
            updates.NewUpdates = Node("NewUpdates", canvas, false);
            updates.NewUpdatesImage = With<Image>(Node("NewUpdatesImage", updates.NewUpdates.transform));
            updates.NewUpdatesDescription = Label("NewUpdatesDescription", updates.NewUpdates.transform);
            Button("CloseNewUpdates", updates.NewUpdates.transform, () => updates.NewUpdates.SetActive(false), "close_button");

            var store = settings.StoreWindow = Node("StoreWindow", canvas, false);
            // Item ids are passed as strings "0", "1" and "2", the same order as itemArt.
            Button("PurchaseItem0", store.transform, () => profile.PurchaseItem("0"), "item_background_1");
            Button("PurchaseItem1", store.transform, () => profile.PurchaseItem("1"), "item_no_ads");
            Button("PurchaseItem2", store.transform, () => profile.PurchaseItem("2"), "item_background_2");

            var coins = settings.PurchaseCoinsWindow = Node("PurchaseCoinsWindow", canvas, false);
            // Each foreach iteration gets its own count, so each lambda keeps its own value:
            // BuyConsumable1100 calls BuyConsumable(1100), and its key is coins_1100.
            foreach (var count in new[] { 550, 1100, 2200, 5500 })
                Button("BuyConsumable" + count, coins.transform, () => purchaser.BuyConsumable(count), "coins_" + count);
            Button("BuyTicket", coins.transform, purchaser.BuyTicket, "ticket");

            var window = settings.SettingsWindow = Node("SettingsWindow", canvas, false);
            settings.SoundToggle = Toggle("SoundToggle", window.transform, null, "sound");
            Localized("QualityLabel", window.transform, "quality");
            settings.QualityPicker = Dropdown("QualityPicker", window.transform, "Low", "Medium", "High", "Ultra");
            Localized("LanguageLabel", window.transform, "language");
            settings.LanguagePicker = Dropdown("LanguagePicker", window.transform, "English", "Русский");

            var gameType = settings.GameModeSettingsWindow = Node("GameModeSettingsWindow", canvas, false);
            var selector = With<GameTypeSelector>(Node("GameTypeSelector", gameType.transform));
            selector.GameTypeGroup = With<ToggleGroup>(selector.gameObject);
            // Each entry is split at the colon into object name and text key; "BotsGame:bots_game"
            // gives a toggle named BotsGame with key bots_game. All three toggles join one
            // ToggleGroup.
            foreach (var type in new[] { "PublicGame:public_game", "PrivateGame:private_game", "BotsGame:bots_game" })
                Toggle(type.Split(':')[0], selector.transform, null, type.Split(':')[1]).group = selector.GameTypeGroup;

            settings.PrivateRoomWindow = Node("PrivateRoomWindow", canvas, false);
            // The bar buttons are found again by hierarchy path. GameObject.Find skips inactive
            // objects, so this relies on MenuBar and its buttons being active at this point.
            Matchmaking(canvas, settings, GameObject.Find("MenuBar/OpenStoreWindow").GetComponent<Button>(),
                GameObject.Find("MenuBar/OpenSettings").GetComponent<Button>(), GameObject.Find("MenuBar/OpenPurchaseCoinsWindow").GetComponent<Button>());

            // The message box, over everything.
            var notify = With<MessageNotify>(Node("MessageNotify", canvas));
            // The message box carries an Image that is switched off at once; the Message child
            // starts inactive.
            With<Image>(notify.gameObject, i => i.enabled = false);
            notify.Message = Node("Message", notify.transform, false);
            notify.Title = Label("Title", notify.Message.transform);
            notify.Description = Label("Description", notify.Message.transform);
            Button("OkMessage", notify.Message.transform, notify.OkMessage, "ok_button");
        }

        /// <summary>A blank sprite under this name, in place of the art.</summary>
        static Sprite Placeholder(string name)
        {
            // Builds a 1×1 texture named after the key and a sprite covering all of it, with the
            // pivot at the bottom-left corner (Vector2.zero).
            return Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero);
        }

        static Dropdown Dropdown(string name, Transform parent, params string[] options)
        {
            // Options keep the order they are passed in: for QualityPicker, "Low" is index 0 and
            // "Ultra" is index 3.
            return With<Dropdown>(Node(name, parent), d => d.options = options.Select(o => new Dropdown.OptionData(o)).ToList());
        }
    }
}
