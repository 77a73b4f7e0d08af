/*
 * Manages the slot list for bought items and what each slot does when used. GetEmptyAndSet places
 * a purchase into an existing stack or a free slot. Setting ItemNumber binds the slot to
 * HealingSalve for 0, Clarity for 1, or StaticAttribItems otherwise, each found on AllItems. Each
 * slot's Update syncs its image, button and count text to ItemsCount, and when the count reaches
 * zero it drops the action and runs any stop action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Inventory : MonoBehaviour
{
    public List<InventoryItem> InventoryItems;

    /// <summary>
    /// Returns the index of the slot used, or -1 when no slot fits. Example: with slots [empty,
    /// stackable item 0 x2], buying item 0 skips slot 0, raises slot 1 to 3 and returns 1.
    /// Non-stackable items always take a new slot.
    /// </summary>
    public int GetEmptyAndSet(int itemIndex, Sprite selectedSprite, ShopItem item)
    {
        for(int i = 0; i < InventoryItems.Count; i++)
        {
            if(InventoryItems[i].ItemsCount > 0)
            {
                if (InventoryItems[i].ItemNumber == itemIndex && InventoryItems[i].IsStackable)
                {
                    InventoryItems[i].ItemsCount++;
                    return i;
                }
            }
            // An empty slot is taken only when no later slot holds a stack of this item.
            else if (!InventoryItems.Exists(x => x.ItemsCount > 0 && x.ItemNumber == itemIndex && x.IsStackable))
            {
                InventoryItems[i].ImageObject.sprite = selectedSprite;
                InventoryItems[i].ItemsCount = 1;
                InventoryItems[i].ItemNumber = itemIndex;
                InventoryItems[i].IsInteractable = item.IsInteractable;
                InventoryItems[i].IsStackable = item.IsStackable;
                InventoryItems[i].Cost = item.Price;
                return i;
            }
        }
        return -1;
    }

    // Update is called once per frame
    void Update()
    {

    }
}

/// <summary>
/// One inventory slot; an ItemsCount of 0 means it is empty.
/// </summary>
public class InventoryItem : MonoBehaviour
{
    public int Cost;
    public Text CountText;
    public bool IsInteractable;
    public bool IsStackable;
    public GameObject AllItems;
    public Button InventoryButton;
    private int _itemsCount;
    private int _itemNumber;
    public Image ImageObject;
    private Func<bool> _actionEvent;
    private Action _actionStopEvent;

    public int ItemsCount
    {
        get { return _itemsCount; }
        // Setting the count also refreshes its label.
        set
        {
            _itemsCount = value;
            CountText.text = _itemsCount.ToString();
        }
    }

    public int ItemNumber
    {
        get { return _itemNumber; }
        // Setting the item number rebinds the use action, which for static items also applies
        // their bonus at once.
        set
        {
            _itemNumber = value;
            UpdateAction();
        }
    }
    
    // Use this for initialization
    void OnEnable()
    {
        ImageObject = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        // Count text shows only for stackable items while the slot holds something.
        if (CountText.enabled != IsStackable && ItemsCount > 0)
        {
            CountText.enabled = IsStackable;
        }
        if(InventoryButton.IsInteractable() != IsInteractable)
        {
            InventoryButton.interactable = IsInteractable;
        }

        if (ItemsCount > 0 && !ImageObject.enabled)
        {
            ImageObject.enabled = true;
            InventoryButton.enabled = true;
        }
        else if(ItemsCount == 0 && ImageObject.enabled)
        {
            // Emptying the slot hides it and runs the stop action, which removes a static item's
            // bonus.
            ImageObject.enabled = false;
            InventoryButton.enabled = false;
            CountText.enabled = false;
            _actionEvent = null;
            if (_actionStopEvent != null)
            {
                _actionStopEvent();
                _actionStopEvent = null;
            }
        }
    }

    /// <summary>
    /// The item is spent only when its action reports success.
    /// </summary>
    public void UseItem()
    {
        if (_actionEvent == null)
            UpdateAction();
        if (_actionEvent())
            ItemsCount--;
    }

    private void UpdateAction()
    {
        if (_itemNumber == 0)
        {
            _actionEvent = () => AllItems.GetComponent<HealingSalve>().UseItem();
        }
        else if (_itemNumber == 1)
        {
            _actionEvent = () => AllItems.GetComponent<Clarity>().UseItem();
        }
        else
        {
            // Static items act on pickup: the bonus is applied here, and a matching removal is
            // queued for when the slot empties.
            _actionEvent = () => AllItems.GetComponent<StaticAttribItems>().UseItem(_itemNumber);
            _actionEvent();
            _actionStopEvent += () => AllItems.GetComponent<StaticAttribItems>().StopItem(_itemNumber);
        }
    }
}
