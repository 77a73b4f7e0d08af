// The host's part: the shop and inventory of mainMap, wired as their scripts expect: the button that opens the
// shop, the closer behind its window, the window (the ten items, the picked item's icon, price and description,
// the Buy button), the inventory's slots (icon and use button, count, sell button) and the holder of the item
// effects (Healing Salve, Clarity, the stat items). UI objects are named after the field or handler they serve.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart
{
    public static partial class Scenes
    {
        /// <summary>The item icons, in the shop's order (its item index).</summary>
        static readonly string[] ShopItems = { "salve", "clarity", "branch", "gloves", "slippers", "mantle", "ring_of_armor", "mask", "ring_of_regen", "boots" };

        const int InventorySlots = 6;

        static void ShopAndInventory(Transform main)
        {
            var effects = Node("AllItems", main);
            With<HealingSalve>(effects);
            With<Clarity>(effects);
            With<StaticAttribItems>(effects);

            // The closer lies behind the window: a tap beside the window closes the shop.
            var closer = Button("ShopCloser", main, null, "close");
            closer.gameObject.SetActive(false);
            var window = Node("Shop", main, false);
            var shop = With<Shop>(window, s =>
            {
                s.ShopCloser = closer.gameObject;
                s.SelectedDefault = Placeholder("no_item");
                s.ShopSprites = new List<Sprite>();
            });
            closer.onClick.AddListener(shop.OpenShop);
            Button("OpenShop", main, shop.OpenShop, "shop");
            for (int i = 0; i < ShopItems.Length; i++)
            {
                var index = i;
                shop.ShopSprites.Add(Placeholder("item_" + ShopItems[i]));
                Button("ShowDescription" + i, window.transform, () => shop.ShowDescription(index)).GetComponent<Image>().sprite = shop.ShopSprites[i];
            }
            shop.SelectedItem = With<Image>(Node("SelectedItem", window.transform));
            Localized("PriceLabel", window.transform, "price");
            shop.Price = Label("Price", window.transform, "0");
            shop.Description = Label("Description", window.transform);
            shop.BuyButton = Button("PurchaseItem", window.transform, shop.PurchaseItem, "buy");

            var inventory = With<Inventory>(Node("Inventory", main), inv => inv.InventoryItems = new List<InventoryItem>());
            shop.InventoryScript = inventory;
            for (int i = 0; i < InventorySlots; i++)
            {
                var slot = i;
                var use = Button("UseItem" + i, inventory.transform, null);
                use.enabled = false;
                use.GetComponent<Image>().enabled = false;
                var item = With<InventoryItem>(use.gameObject, it =>
                {
                    it.AllItems = effects;
                    it.InventoryButton = use;
                    it.CountText = Label("CountText", use.transform);
                });
                use.onClick.AddListener(item.UseItem);
                Button("SellItem" + i, use.transform, () => shop.SellItem(slot), "sell");
                inventory.InventoryItems.Add(item);
            }
        }
    }
}
