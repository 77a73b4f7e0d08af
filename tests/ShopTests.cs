/*
 * Exercises the in-game shop in a bot match through scripted UI commands sent to a Player. Each
 * test enters a match as a given hero, selects items by description index and purchases them. It
 * then checks the rendered shop and inventory text, and the hero's characteristics model read
 * through Picker. Gold is also set directly on that model to stage prices against the available
 * funds.
 */
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        static Player InBotGame(string hero) { return MatchTests.InBotGame(hero); }

        /// <summary>
        /// Evaluated on each access rather than cached, so it reads whatever characteristics Picker
        /// holds at that moment.
        /// </summary>
        static CharacteristicsModel Hero { get { return Picker.MainCharacteristics.Model; } }

        /// <summary>
        /// Selecting the description first is what points PurchaseItem at that item index.
        /// </summary>
        static string Buy(Player p, int item) { return p.Do("click ShowDescription" + item, "click PurchaseItem"); }

        [Fact]
        public void ShopShowsTheItemSellsItForGoldAndTakesItBackForHalf()
        {
            var p = InBotGame("Ursa");
            p.Do("click OpenShop");
            var shop = p.Do("click ShowDescription0", "show Shop");
            Assert.Contains("SelectedItem: image item_salve", shop);
            Assert.Contains("Price: \"110\"", shop);
            Assert.Contains("ДЛИТЕЛЬНОСТЬ: <color=\"orange\">8</color>", shop);
            Buy(p, 0);
            Buy(p, 0);
            Assert.Contains("UseItem0: <button> image item_salve\n  CountText: \"2\"", p.Do("show Inventory"));
            // The hero starts with 625 gold, and two Salves at 110 each leave 405.
            Assert.Equal(625 - 220, Hero.Gold);

            // Item 9 costs 500, as in the death test (625 - 500 = 125), so it cannot be bought
            // with the 405 left.
            Assert.Contains("PurchaseItem: <button, disabled>", p.Do("click ShowDescription9", "show PurchaseItem"));
            Assert.Contains("no active button PurchaseItem", p.Do("click PurchaseItem"));

            var strength = p.Do("show StrengthValue");
            Buy(p, 3);
            Assert.Contains("UseItem1: <button, disabled> image item_gloves", p.Do("show Inventory"));
            Assert.NotEqual(strength, p.Do("show StrengthValue"));
            p.Do("click SellItem1", "click SellItem0");
            Assert.Equal(strength, p.Do("show StrengthValue"));
            // A sale refunds half the price, rounded down: gloves 135 give back 67, and a Salve at
            // 110 gives back 55.
            Assert.Equal(625 - 220 - 135 + 67 + 55, Hero.Gold);
            var inventory = p.Do("show Inventory");
            Assert.Contains("UseItem0: <button> image item_salve\n  CountText: \"1\"", inventory);
            Assert.Contains("UseItem1: <button, disabled>\n", inventory);

            // A Salve bought while an earlier slot is free joins the Salves already held.
            p.Do("click SellItem0");
            // Trace: both slots are empty, the gloves take slot 0 and a Salve takes slot 1.
            // Selling the gloves frees slot 0, yet the next Salve stacks in slot 1 and slot 0
            // stays empty.
            Buy(p, 3);
            Buy(p, 0);
            p.Do("click SellItem0");
            Buy(p, 0);
            inventory = p.Do("show Inventory");
            Assert.Contains("UseItem0: <button, disabled>\n", inventory);
            Assert.Contains("UseItem1: <button> image item_salve\n  CountText: \"2\"", inventory);

            p.Do("click ShopCloser");
            Assert.Contains("nothing named Shop", p.Do("show Shop"));
        }

        [Fact]
        public void PriceIsTakenFromGoldThenStaticGoldAndOnlyForAFreeSlot()
        {
            var p = InBotGame("Pudge");
            p.Do("click OpenShop");
            // The gloves cost 135, so the 100 Gold is drained to 0 and the other 35 comes from
            // StaticGold.
            Hero.Gold = 100;
            Hero.StaticGold = 50;
            var spent = Hero.StaticGold;
            Buy(p, 3);
            Assert.Equal(0, Hero.Gold);
            Assert.InRange(spent - Hero.StaticGold, 34, 35); // a tick of gold over time may fall in between

            Hero.Gold = 5000;
            for (int item = 4; item <= 8; item++) Buy(p, item);
            // Items 4 to 8 cost 135, 135, 175, 325 and 300 in that order, filling six slots
            // together with the gloves.
            Assert.Equal(5000 - 135 - 135 - 175 - 325 - 300, Hero.Gold);
            // Gold is still ample here, so items 9 and 0 are refused only because no slot is free.
            Buy(p, 9);
            Buy(p, 0);
            Assert.Equal(5000 - 135 - 135 - 175 - 325 - 300, Hero.Gold);
        }

        [Fact]
        public void SalveAndClarityRestoreUntilTheHeroIsHurtOrFull()
        {
            var p = InBotGame("Ursa");
            // Three Salves go to slot 0 and one of item 1 to slot 1.
            p.Do("click OpenShop", "click ShowDescription0", "click PurchaseItem", "click PurchaseItem", "click PurchaseItem",
                "click ShowDescription1", "click PurchaseItem", "click ShopCloser");
            p.Do("click ActivateChat", "type GameChat/InputLine /setdamage 300", "click GameChat/SendMessageToChat");
            var hurt = Hero.HealthCurrent;
            p.Do("click UseItem0", "wait 1");
            Assert.Equal(40, Hero.HealthRegenBonuses);
            Assert.True(Hero.HealthCurrent > hurt + 40);
            // A hit of 10 while the Salve runs cancels its regeneration bonus.
            p.Do("click UseItem0", "wait 0.1", "type GameChat/InputLine /setdamage 10", "click GameChat/SendMessageToChat", "wait 0.1");
            Assert.Equal(0, Hero.HealthRegenBonuses);

            p.Do("click UseItem0", "wait 3");
            Assert.Equal(Hero.HealthMax, Hero.HealthCurrent);
            Assert.Equal(0, Hero.HealthRegenBonuses);
            // All three Salves are used, so the slot has no button left.
            Assert.Contains("no active button UseItem0", p.Do("click UseItem0"));

            Hero.ManaCurrent = Hero.ManaMax - 20; // as a skill spends it
            p.Do("click UseItem1", "wait 1");
            Assert.Equal(1.4, Hero.ManaRegenBonuses);
            p.Do("wait 10");
            Assert.Equal(Hero.ManaMax, Hero.ManaCurrent);
            Assert.Equal(0, Hero.ManaRegenBonuses);
        }

        [Fact]
        public void DeathCostsMoreGoldTheMoreTheHeroCarries()
        {
            var p = InBotGame("Ursa");
            p.Do("click OpenShop", "click ShowDescription9", "click PurchaseItem", "click ShopCloser");
            Assert.Equal(125, Hero.Gold);
            // /setdamage makes the hero its own killer: it dies (50 + 500 / 40 lost) and earns the kill of a level 1 hero (110 + 8).
            p.Do("click ActivateChat", "type GameChat/InputLine /setdamage 100000", "click GameChat/SendMessageToChat");
            // 500 / 40 is 12.5, so the death costs 62 once the half is dropped, and the kill adds
            // 118.
            Assert.Equal(125 - 62 + 118, Hero.Gold);
        }
    }
}
