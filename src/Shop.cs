/*
 * A Unity shop panel that builds a fixed catalogue of item prices and descriptions in Start, opens
 * and closes together with a separate closer object, shows the selected entry and moves gold
 * between the character model and the inventory on purchase and sale. Catalogue position is the
 * shared item number: ShowDescription and PurchaseItem use it to index both ShopSprites and
 * _baseItems, the inventory receives it on purchase, and SellItem reads it back as ItemNumber.
 * Awake publishes the inventory to a static field so CalculateNetWorth can run without a Shop
 * instance.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class Shop : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake from the instance field, so it holds the inventory of the most recently
    /// awakened Shop and stays null until then.
    /// </summary>
    public static Inventory GlobalInventoryScript;
    public Inventory InventoryScript;
    public GameObject ShopCloser;
    public Sprite SelectedDefault;
    public Image SelectedItem;
    public Text Price, Description;
    public Button BuyButton;
    /// <summary>
    /// Parallel to _baseItems: the sprite at index i belongs to catalogue entry i, so both lists
    /// need the same order and length.
    /// </summary>
    public List<Sprite> ShopSprites;
    /// <summary>
    /// Filled in Start, so ShowDescription, Update and the trade methods rely on Start having run
    /// before they index it.
    /// </summary>
    private List<ShopItem> _baseItems;

    /// <summary>
    /// A value of -1 means nothing is selected; Update then skips the affordability check.
    /// </summary>
    private int _selectedIndex;

    private void Awake()
    {
        GlobalInventoryScript = InventoryScript;
    }

    private void Start()
    {
        GenerateItems();
    }

    private void GenerateItems()
    {
        // Entries are appended in a fixed order that defines each item's number: indices 0 and 1
        // are the stackable, interactable consumables, and indices 2 to 9 are the non-stackable
        // equipment.
        _baseItems = new List<ShopItem>();

        // Потребляемый
        _baseItems.Add(new ShopItem
        {
            IsInteractable = true,
            IsStackable = true,
            Price = 110,
            Description =
                "Использование: постепенно восстанавливает здоровье цели. Если ее атакует вражеский герой или Рошан, восстановление прекращается." +
                "\r\n" +
                "\r\n" +
                "ДЛИТЕЛЬНОСТЬ: <color=\"orange\">8</color>\r\n" +
                "ПОПОЛНЯЕТ ЗДОРОВЬЯ: <color=\"orange\"> 400 </color>"
        });
        
        _baseItems.Add(new ShopItem
        {
            IsInteractable = true,
            IsStackable = true,
            Price = 50,
            Description =
                "Использование: постепенно восстанавливает ману цели. Если ее атакует вражеский герой или Рошан, восстановление прекращается." +
                "\r\n" +
                "\r\n" +
                "ПОПОЛНЯЕТ МАНЫ: <color=\"orange\">150</color>\r\n" +
                "ДЛИТЕЛЬНОСТЬ: <color=\"orange\"> 50 </color>"
        });

        // Экипируемые
        _baseItems.Add(new ShopItem
        {
            IsInteractable = false,
            IsStackable = false,
            Price = 50,
            Description =
                "Если вы будете носить это с собой, то это гарантирует Хорошую Игру." +
                "\r\n" +
                "\r\n" +
                "БОНУС: +<color=\"orange\">1</color> ко всем атрибутам"
        });

        _baseItems.Add(new ShopItem
        {
            IsInteractable = false,
            IsStackable = false,
            Price = 135,
            Description =
                "Шипованные кожаные перчатки, которые дают грубую силу." +
                "\r\n" +
                "\r\n" +
                "БОНУС: +<color=\"orange\">3</color> к силе"
        });
        _baseItems.Add(new ShopItem
        {
            IsInteractable = false,
            IsStackable = false,
            Price = 135,
            Description =
                "Легкие ботинки, сделанные из кожи паука, обостряют ваше чутье.\r\n" +
                "\r\n" +
                "БОНУС: +<color=\"orange\">3</color> к ловкости"
        });
        _baseItems.Add(new ShopItem
        {
            IsInteractable = false,
            IsStackable = false,
            Price = 135,
            Description =
                "Прекрасная сапфировая мантия, которую королевы носили из поколения в поколение.\r\n" +
                "\r\n" +
                "БОНУС: +<color=\"orange\">3</color> к интеллекту"
        });

        _baseItems.Add(new ShopItem
        {
            IsInteractable = false,
            IsStackable = false,
            Price = 175,
            Description =
                "Мерцающее кольцо, защищающее своего носителя.\r\n" +
                "\r\n" +
                "БОНУС: +<color=\"orange\">2.0</color> к броне"
        });
        _baseItems.Add(new ShopItem
        {
            IsInteractable = false,
            IsStackable = false,
            Price = 325,
            Description =
                "Маска, в основном используемая для проведения разнообразных ритуалов магами и колдунами.\r\n" +
                "\r\n" +
                "БОНУС: +<color=\"orange\">0.5</color> к регенерации маны"
        });
        _baseItems.Add(new ShopItem
        {
            IsInteractable = false,
            IsStackable = false,
            Price = 300,
            Description =
                "Гномы считают, что это кольцо приносит удачу.\r\n" +
                "\r\n" +
                "БОНУС: +<color=\"orange\">1.5</color> к регенерации здоровья"
        });

        _baseItems.Add(new ShopItem
        {
            IsInteractable = false,
            IsStackable = false,
            Price = 500,
            Description =
                "Удобная обувь, ускоряющая передвижение." +
                "\r\n" +
                "(Основные бонусы к скорости передвижения от нескольких пар ботинок не складываются.)" +
                "\r\n" +
                "\r\n" +
                "БОНУС: +<color=\"orange\">50</color> к скорости передвижения"
        });
    }

    // ReSharper disable once UnusedMember.Local
    private void CountMoney()
    {
    }

    /// <summary>
    /// Acts as a toggle; closing hides the panel and the closer, opening shows both.
    /// </summary>
    public void OpenShop()
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            ShopCloser.SetActive(false);
        }
        else
        {
            // Clears the selection before showing the panel, so a previously chosen item is not
            // displayed or bought again.
            ShowDescription(-1);
            gameObject.SetActive(true);
            ShopCloser.SetActive(true);
        }
    }

    public void ShowDescription(int index)
    {
        _selectedIndex = index;
        // The -1 sentinel resets the sprite, price and description and hides the buy button; any
        // other index must be valid in both ShopSprites and _baseItems.
        if (index == -1)
        {
            SelectedItem.sprite = SelectedDefault;
            Price.text = "0";
            Description.text = string.Empty;
            BuyButton.gameObject.SetActive(false);
            return;
        }

        SelectedItem.sprite = ShopSprites[index];
        Price.text = _baseItems[index].Price.ToString();
        Description.text = _baseItems[index].Description;

        BuyButton.gameObject.SetActive(true);
    }

    private void Update()
    {
        // Checked every frame while an item is selected; affordability counts Gold plus
        // StaticGold, e.g. price 135 with Gold 100 and StaticGold 40 gives 140, so the button is
        // enabled.
        if (_selectedIndex != -1)
            BuyButton.interactable = Picker.MainCharacteristics.Model.Gold +
                                     Picker.MainCharacteristics.Model.StaticGold >= _baseItems[_selectedIndex].Price;
    }

    public void PurchaseItem()
    {
        // A slot is reserved before any gold is taken, and gold is charged only when a slot index
        // other than -1 comes back, so a full inventory costs nothing.
        var slotIndex = InventoryScript.GetEmptyAndSet(_selectedIndex, ShopSprites[_selectedIndex],
            _baseItems[_selectedIndex]);
        if (slotIndex != -1)
        {
            // ReSharper disable once InvertIf
            if (Picker.MainCharacteristics.Model.Gold >= _baseItems[_selectedIndex].Price)
            {
                Picker.MainCharacteristics.Model.Gold -= _baseItems[_selectedIndex].Price;
            }
            else
            {
                int gold = Picker.MainCharacteristics.Model.Gold;
                Picker.MainCharacteristics.Model.Gold -= gold;
                Picker.MainCharacteristics.Model.StaticGold -= _baseItems[_selectedIndex].Price - gold;
            }
        }
    }

    public void SellItem(int itemId)
    {
        // A slot with no items returns without changing gold or the count.
        if (InventoryScript.InventoryItems[itemId].ItemsCount <= 0)
        {
            return;
        }
        var item = InventoryScript.InventoryItems[itemId];
        // The refund is based on the catalogue price found through the slot's ItemNumber, not on
        // the slot's own Cost.
        var price = _baseItems[item.ItemNumber].Price;
        item.ItemsCount--;
        // Integer division halves the price with rounding down, so selling a 135-gold item returns
        // 67.
        Picker.MainCharacteristics.Model.Gold += price / 2;
    }

    /// <summary>
    /// Sums Cost times ItemsCount over all inventory slots, and returns 0 when no Shop has awoken
    /// to set the static inventory.
    /// </summary>
    public static int CalculateNetWorth()
    {
        if (GlobalInventoryScript == null)
        {
            return 0;
        }

        var result = 0;
        foreach (var slot in GlobalInventoryScript.InventoryItems)
        {
            result += slot.Cost * slot.ItemsCount;
        }

        return result;
    }
}

/// <summary>
/// One catalogue entry: Price is in gold, and Description is rich text whose color tags are
/// rendered by the Description text field.
/// </summary>
public class ShopItem
{
    public int Price;
    public string Description;

    /// <summary>
    /// Only the two consumables set these flags to true; the whole entry is passed to the inventory
    /// when it is bought.
    /// </summary>
    public bool IsInteractable;
    public bool IsStackable;
}
