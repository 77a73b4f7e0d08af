/*
 * Holds the effects behind inventory items, all acting on Picker's main player. Clarity and
 * HealingSalve raise a regen bonus on UseItem, then in Update restore the saved bonus when time
 * runs out, when health drops, or when the resource is full, announcing start and end through the
 * buffered "UseItemEffect" RPC. StaticAttribItems adds or removes fixed stat amounts by item index
 * and is driven by InventoryItem. UseItem returns false without effect when there is no main
 * player, and the two regen items also return false when it is dead.
 */
using UnityEngine;

public class Clarity : MonoBehaviour
{
    /// <summary>
    /// Time of the latest use; the effect runs until 50 seconds after it.
    /// </summary>
    float _timeToStop;
    /// <summary>
    /// Mana regen bonus from before the effect, restored when it stops.
    /// </summary>
    double _lastManaBonuses;
    bool _startedHealing;
    /// <summary>
    /// Health at the previous frame; any drop below it ends the effect.
    /// </summary>
    double _lastHealth;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (_startedHealing)
        {
            // Ends on timeout, on any health loss, or once mana is full. Example: used at 10 s, it
            // ends by 60 s at the latest.
            if (Time.time > _timeToStop + 50 || Picker.MainCharacteristics.Model.HealthCurrent < _lastHealth || 
                Picker.MainCharacteristics.Model.ManaCurrent >= Picker.MainCharacteristics.Model.ManaMax)
            {
                Picker.MainCharacteristics.Model.ManaRegenBonuses = _lastManaBonuses;
				
				Picker.MainController.PhotonViewObject.RPC("UseItemEffect", PhotonTargets.AllBuffered, "Clarity", false);
				
                _startedHealing = false;
            }
            else
            {
                // Tracking health each frame lets the next frame spot damage even while regen
                // raises it.
                _lastHealth = Picker.MainCharacteristics.Model.HealthCurrent;
            }
        }
    }

    public bool UseItem()
    {
        if (Picker.MainPlayer && !Picker.MainController.IsDie)
        {
            _lastHealth = Picker.MainCharacteristics.Model.HealthCurrent;
            // The old bonus is saved only when no effect is running, so a second use does not
            // store 1.4 as the value to restore.
            if (!_startedHealing)
                _lastManaBonuses = Picker.MainCharacteristics.Model.ManaRegenBonuses;
            Picker.MainCharacteristics.Model.ManaRegenBonuses = 1.4;
            // A repeat use restarts the 50-second window.
            _timeToStop = Time.time;
            _startedHealing = true;
            
			Picker.MainController.PhotonViewObject.RPC("UseItemEffect", PhotonTargets.AllBuffered, "Clarity", true);
            
			return true;
        }
        else
        {
            return false;
        }
    }
    
}

public class HealingSalve : MonoBehaviour
{
	float _timeToStop;
	double _lastHealthBonuses;
	bool _startedHealing;
	double _lastHealth;
	
	// Use this for initialization
	void Start () {
		
	}

    // Update is called once per frame
    void Update()
    {
        if (_startedHealing)
        {
			// Same stop rules as Clarity, with an 8-second window and full health as the ceiling.
			if (Time.time > _timeToStop + 8 || Picker.MainCharacteristics.Model.HealthCurrent < _lastHealth ||
                Picker.MainCharacteristics.Model.HealthCurrent >= Picker.MainCharacteristics.Model.HealthMax)
			{
				Picker.MainCharacteristics.Model.HealthRegenBonuses = _lastHealthBonuses;
				
				Picker.MainController.PhotonViewObject.RPC("UseItemEffect", PhotonTargets.AllBuffered, "HealingSalve", false);
				
				_startedHealing = false;
			}
			else
			{
				_lastHealth = Picker.MainCharacteristics.Model.HealthCurrent;
			}
        }
    }

    public bool UseItem()
    {
        if (Picker.MainPlayer && !Picker.MainController.IsDie )
        {
            _lastHealth = Picker.MainCharacteristics.Model.HealthCurrent;
            if (!_startedHealing)
                _lastHealthBonuses = Picker.MainCharacteristics.Model.HealthRegenBonuses;
            // Replaces, rather than adds to, the health regen bonus while active.
            Picker.MainCharacteristics.Model.HealthRegenBonuses = 40;
            _timeToStop = Time.time;
            _startedHealing = true;

			Picker.MainController.PhotonViewObject.RPC("UseItemEffect", PhotonTargets.AllBuffered, "HealingSalve", true);
            
			return true;
        }
        else
        {
            return false;
        }
    }
}

public class StaticAttribItems : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Undoes exactly what UseItem applied for the same index.
    /// </summary>
    public void StopItem(int itemIndex)
    {
        SetItem(itemIndex, false);
    }

    public bool UseItem(int itemIndex)
    {
        if (!Picker.MainPlayer)
            return false;
        SetItem(itemIndex, true);
        return true;
    }

    /// <summary>
    /// Indices 2 to 9 carry a bonus; start adds and stop subtracts the same amount, so a matched
    /// pair leaves the stats unchanged. Any other index does nothing.
    /// </summary>
    public void SetItem(int itemIndex, bool isStart)
    {
        switch (itemIndex)
        {
            case 2:
                Picker.MainCharacteristics.Model.Agility += isStart ? 1 : -1;
                Picker.MainCharacteristics.Model.Intelligence += isStart ? 1 : -1;
                Picker.MainCharacteristics.Model.Strength += isStart ? 1 : -1;
                break;
            case 3:
                Picker.MainCharacteristics.Model.Strength += isStart ? 3 : -3;
                break;
            case 4:
                Picker.MainCharacteristics.Model.Agility += isStart ? 3 : -3;
                break;
            case 5:
                Picker.MainCharacteristics.Model.Intelligence += isStart ? 3 : -3;
                break;
            case 6:
                Picker.MainCharacteristics.Model.StartArmor += isStart ? 2 : -2;
                break;
            case 7:
                Picker.MainCharacteristics.Model.BaseManaRegen += isStart ? 0.5 : -0.5;
                break;
            case 8:
                Picker.MainCharacteristics.Model.BaseHealthRegen += isStart ? 1.5 : -1.5;
                break;
            case 9:
                Picker.MainCharacteristics.Model.SpeedOfMove += isStart ? 50 : -50;
                break;
        }
    }
}
