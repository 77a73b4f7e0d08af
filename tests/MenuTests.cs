/*
 * Integration tests of the main menu, each run against an in-process account server reachable
 * through Servers.Account. The InMenu helper registers a fresh account and enters the menu.
 * Restarted starts a new Player on the same Device and logs in again with the saved login, which
 * shows whether state survives a restart. The tests change server-side account fields directly,
 * act through the scripted Player, and then check the rendered screen text, PlayerPrefs or the
 * server record. Billing declines purchases unless BillingStandIn.PayNextPurchase is called first,
 * and the static ad-removal flag is reset by hand.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The script command that prints the message box, used after each purchase.
        /// </summary>
        const string Message = "show Message";

        /// <summary>Registers a new account on a new device and enters the menu.</summary>
        internal static Player InMenu(out string login)
        {
            login = Player.Unique("menu");
            var p = new Player();
            p.Do("toggle RememberMe on", "type LoginFieldText " + login, "type PassFieldText secret", "click StartRegister", "wait 0.2", "click EnterMenuFromLogin", "wait 0.1");
            return p;
        }

        /// <summary>A new start on the same device: the saved login logs in, then the menu.</summary>
        internal static Player Restarted(Player p)
        {
            // Reusing the old player's Device keeps its PlayerPrefs, which hold the saved login,
            // nickname, settings and game type that the tests expect to persist.
            p = new Player(device: p.Device);
            p.Do("wait 0.2", "click EnterMenuFromLogin", "wait 0.1");
            return p;
        }

        [Fact]
        public void ProfileShowsWhatTheServerHolds()
        {
            string login;
            var p = InMenu(out login);
            // A new account starts with 550 gold.
            Assert.Contains("GoldCount: \"550\"", p.Do("show"));

            var account = Servers.Account.Accounts[login];
            // Values are written straight to the server record and only show after a restart. Wins
            // is shown as a share of games: 3 of 4 gives 75%.
            account.Wins = 3; account.Games = 4; account.Rate = 1200; account.Gold = 90; account.Nick = "Hawk";
            account.Items.Add("2");
            var screen = Restarted(p).Do("show");
            Assert.Contains("Wins: \"75%\"", screen);
            Assert.Contains("Games: \"4\"", screen);
            Assert.Contains("GoldCount: \"90\"", screen);
            Assert.Contains("RateText: \"1200\"", screen);
            Assert.Contains("uiNickname: \"Hawk\"", screen);
            // The owned item "2" fills the first inventory slot with its image, and the next slot
            // stays a disabled button.
            Assert.Contains("InventorySlot0: <button>\n  DescriptionImage: image item_background_2", screen);
            Assert.Contains("InventorySlot1: <button, disabled>", screen);
        }

        [Fact]
        public void NicknameIsKeptOnTheServerAndOnTheDevice()
        {
            string login;
            var p = InMenu(out login);
            p.Do("type NicknameField Falcon", "click SetNickname", "wait 0.1");
            Assert.Equal("Falcon", Servers.Account.Accounts[login].Nick);
            Assert.Equal("Falcon", PlayerPrefs.GetString("Nickname"));
            Assert.Contains("uiNickname: \"Falcon\"", Restarted(p).Do("show uiNickname"));
        }

        [Fact]
        public void BuyingAnItemTakesCoinsOrDeclines()
        {
            string login;
            var p = InMenu(out login);
            p.Do("click OpenStoreWindow", "click PurchaseItem2", "wait 0.1");
            Assert.Contains("The item is yours.", p.Do(Message));
            // Buying item 2 takes 350 coins, so 550 falls to 200, and the item is recorded on the
            // server.
            Assert.Equal(new[] { "2" }, Servers.Account.Accounts[login].Items);
            var screen = p.Do("click OkMessage", "show");
            Assert.Contains("GoldCount: \"200\"", screen);
            Assert.Contains("InventorySlot0: <button>", screen);
            Assert.DoesNotContain("\nDescription: ", screen);

            Assert.Contains("You already have this item.", p.Do("click PurchaseItem2", "wait 0.1", Message));
            // A duplicate purchase is refused. Item 0 costs 550 coins and the player holds only
            // 200, so it is declined, and neither gold nor items change.
            Assert.Contains("Not enough coins. This item costs 550 coins.", p.Do("click OkMessage", "click PurchaseItem0", "wait 0.1", Message));
            Assert.Equal(200, Servers.Account.Accounts[login].Gold);
            Assert.Single(Servers.Account.Accounts[login].Items);
        }

        [Fact]
        public void AnOwnedBackgroundIsUsedAndPutAway()
        {
            string login;
            var p = InMenu(out login);
            p.Do("click OpenStoreWindow", "click PurchaseItem0", "wait 0.1", "click OkMessage");
            // Clicking an owned background in the inventory opens options with Accept. Accept
            // applies it, it stays after a restart, and Decline restores the default menu
            // background.
            Assert.Contains("Accept: <button>", p.Do("click InventorySlot0", "show OptionsMenu"));
            Assert.Contains("image background_1", p.Do("click Accept", "show MainBackground"));
            p = Restarted(p);
            Assert.Contains("image background_1", p.Do("show MainBackground"));
            Assert.Contains("image menu_background", p.Do("click InventorySlot0", "click Decline", "show MainBackground"));
        }

        [Fact]
        public void AdsShowUnlessAdsRemovalIsOwned()
        {
            // The private static _isPurchased flag outlives a single test, so it is reached by
            // reflection and set back to false in finally to keep ads showing for later tests.
            var purchased = typeof(AdsRemover).GetField("_isPurchased", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                string login;
                var p = InMenu(out login);
                var screen = p.Do("show");
                Assert.Contains("ad shown: banner menu-banner at the bottom", screen);
                Assert.Contains("ad shown: interstitial menu-interstitial", screen);

                // Owning item "1" removes only the interstitial ad; the banner still shows after
                // the restart.
                Servers.Account.Accounts[login].Items.Add("1");
                AdsRemover.IsLoaded = false; // as on a new start of the program
                screen = Restarted(p).Do("show");
                Assert.Contains("ad shown: banner", screen);
                Assert.DoesNotContain("interstitial", screen);
            }
            finally
            {
                purchased.SetValue(null, false);
            }
        }

        [Fact]
        public void BuyingCoinsOrTheTicketUnpaidAddsNothing()
        {
            string login;
            var p = InMenu(out login);
            // With no PayNextPurchase call, both the 550-coin pack and the ticket purchase fail.
            // The gold stays at the starting 550 and no ticket is recorded.
            p.Do("click OpenPurchaseCoinsWindow", "click BuyConsumable550", "wait 0.1");
            Assert.Contains("The purchase failed (PaymentDeclined). No coins were added.", p.Do(Message));
            p.Do("click OkMessage", "click BuyTicket", "wait 0.1");
            Assert.Contains("The purchase failed", p.Do(Message));
            Assert.Equal(550, Servers.Account.Accounts[login].Gold);
            Assert.Null(Servers.Account.Accounts[login].Ticket);
        }

        [Fact]
        public void PaidCoinsAndTicketReachTheServer()
        {
            string login;
            var p = InMenu(out login);
            // This test calls it once before each purchase it expects to be paid.
            BillingStandIn.PayNextPurchase();
            p.Do("click OpenPurchaseCoinsWindow", "click BuyConsumable1100", "wait 0.1");
            Assert.Contains("The coins have been added.", p.Do(Message));
            // The 1100-coin pack added to the starting 550 gives 1650, both on screen and on the
            // server.
            Assert.Contains("GoldCount: \"1650\"", p.Do("show GoldCount"));
            Assert.Equal(1650, Servers.Account.Accounts[login].Gold);

            BillingStandIn.PayNextPurchase();
            p.Do("click OkMessage", "click BuyTicket", "wait 0.1");
            Assert.Contains("Winter Cup", p.Do(Message));
            Assert.Equal("10001", Servers.Account.Accounts[login].Ticket);
        }

        [Fact]
        public void NewsShowsOnceWithItsImageAndOffer()
        {
            string login;
            var p = InMenu(out login);
            var screen = p.Do("show");
            // The news text comes from the server's News entry, and its 64x32 image is shown in
            // the news panel and in the main window.
            Assert.Contains("NewUpdatesDescription: \"" + Servers.Account.News.English + "\"", screen);
            Assert.Contains("NewUpdatesImage: image 64x32", screen);
            Assert.Contains("MainWindowUpdateImage: image 64x32", screen);
            Assert.Contains("NewUpdateButtonDescription: \"Buy 550 coins\"", screen);
            // Once closed, the news panel stays gone, and it does not come back after a restart
            // either. The offer button still starts a coin purchase, which fails because nothing
            // was paid.
            Assert.DoesNotContain("NewUpdatesDescription", p.Do("click CloseNewUpdates", "show"));
            Assert.Contains("The purchase failed", p.Do("click NewUpdateButton", "wait 0.1", Message));

            Assert.DoesNotContain("NewUpdatesDescription", Restarted(p).Do("show"));
        }

        [Fact]
        public void SettingsKeepSoundQualityAndLanguage()
        {
            string login;
            var p = InMenu(out login);
            Assert.Contains("MainMenuMusic: playing menu_music", p.Do("show MainMenuMusic"));
            // Turning sound off stores 0 under PLAYRPLS and stops the menu music. Choosing index 3
            // in QualityPicker sets quality level 5, which is shown as Ultra after the restart.
            p.Do("click OpenSettings", "toggle SoundToggle off", "choose QualityPicker 3", "choose LanguagePicker 1");
            Assert.Equal(0, PlayerPrefs.GetInt("PLAYRPLS"));
            Assert.Equal(5, QualitySettings.GetQualityLevel());
            Assert.DoesNotContain("playing", p.Do("show MainMenuMusic"));
            // The label is still in English right after choosing language index 1; the new
            // language shows only after the restart.
            Assert.Contains("OpenSettingsLabel: \"Settings\"", p.Do("show"));

            var screen = Restarted(p).Do("click OpenSettings", "show");
            Assert.Contains("OpenSettingsLabel: \"Настройки\"", screen);
            Assert.Contains("SoundToggle: (off)", screen);
            Assert.Contains("QualityPicker: {Ultra}", screen);
            Assert.DoesNotContain("playing", screen);
        }

        [Fact]
        public void EachWindowOpensAndClosesAndTheMessageBoxCloses()
        {
            string login;
            var p = InMenu(out login);
            // Each entry pairs a button with the window it opens. Clicking the button once shows
            // the window and hides MainWindow, and clicking it again reverses both.
            var windows = new[] { "OpenSettings:SettingsWindow", "OpenStoreWindow:StoreWindow", "OpenPurchaseCoinsWindow:PurchaseCoinsWindow", "OpenGameSettingsWindow:GameModeSettingsWindow", "PrivateLobbyOpen:PrivateRoomWindow" };
            foreach (var w in windows)
            {
                var parts = w.Split(':');
                p.Do("click " + parts[0]);
                Assert.NotNull(GameObject.Find(parts[1]));
                Assert.Null(GameObject.Find("MainWindow"));
                p.Do("click " + parts[0]);
                Assert.Null(GameObject.Find(parts[1]));
                Assert.NotNull(GameObject.Find("MainWindow"));
            }
            // Opening settings while the store is open closes the store.
            p.Do("click OpenStoreWindow", "click OpenSettings");
            Assert.Null(GameObject.Find("StoreWindow"));

            // A declined purchase raises the message box, and OkMessage must remove it completely.
            p.Do("click OpenPurchaseCoinsWindow", "click BuyConsumable550", "wait 0.1", "click OkMessage");
            Assert.Equal("nothing named Message\n", p.Do(Message));
        }

        [Fact]
        public void ChosenGameTypeIsKeptAcrossRestarts()
        {
            string login;
            var p = InMenu(out login);
            // PublicGame is the default type. Switching BotsGame on saves 2 under GameType, and
            // after a restart BotsGame is on again while PublicGame is off.
            Assert.Contains("PublicGame: (on)", p.Do("click OpenGameSettingsWindow", "show GameModeSettingsWindow"));
            p.Do("toggle BotsGame on");
            Assert.Equal(2, PlayerPrefs.GetInt("GameType"));
            var screen = Restarted(p).Do("click OpenGameSettingsWindow", "show GameModeSettingsWindow");
            Assert.Contains("BotsGame: (on)", screen);
            Assert.Contains("PublicGame: (off)", screen);
        }
    }
}
