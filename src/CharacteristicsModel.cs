/*
 * Exposes a networked character's stats as properties whose values live in Photon custom
 * properties on the owner of the attached PhotonView, keyed by a stat name and the view's viewID
 * through PhotonHelper. Getters return the stored value, or zero when it is absent. Setters write
 * the value back, and most of them raise a notification through OnPropertyChanged.
 * OnPropertyChanged sends that notification to PropertyChanged subscribers or, when there are
 * none, to the linked PlayerCharacteristics. On clients that do not own the view, Update re-raises
 * the health and mana notifications every frame so listeners refresh without a local setter call.
 */
using Assets.Scripts.General.Helpers;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// RequireComponent makes Unity add a PhotonView with this component, but PhotonViewObject must
/// still be set to reference it.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class CharacteristicsModel : Photon.MonoBehaviour, INotifyPropertyChanged
{
	/// <summary>
	/// Called directly by OnPropertyChanged only while PropertyChanged has no subscribers, and only
	/// if Unity's bool check on it passes.
	/// </summary>
	public PlayerCharacteristics Characteristics;
	/// <summary>
	/// Invoked once from Start when assigned.
	/// </summary>
	public UnityEvent StartableAction;
	/// <summary>
	/// Supplies the owner and viewID for every property read and write, so each accessor throws
	/// NullReferenceException until this is set.
	/// </summary>
	public PhotonView PhotonViewObject;

	/// <summary>
	/// Set to true by the health, mana, Level and attribute setters; nothing in this class sets it
	/// back to false.
	/// </summary>
	private bool _isCharacteristicsChanged = false;

	public double HealthCurrent
	{
		get
		{
			// Reads the value stored under "HealthCurrent" for this view's id and falls back to
			// 0.0 when no such entry exists yet.
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "HealthCurrent", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			// Reading the current stored value first skips the network write and the notification
			// when nothing changes. The comparison is exact double equality, so 50.0 against
			// 50.0000001 still counts as a change.
			if (HealthCurrent.Equals(value))
				return;

			_isCharacteristicsChanged = true;
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "HealthCurrent", 
				value, PhotonViewObject.viewID);
			OnPropertyChanged("HealthCurrent");
		}
	}

	public double HealthMax
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "HealthMax", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			if (HealthMax.Equals(value))
				return;

			_isCharacteristicsChanged = true;
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "HealthMax", value, PhotonViewObject.viewID);
			OnPropertyChanged("HealthMax");
		}
	}

	public double ManaCurrent
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "ManaCurrent", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			// Negative input is clamped to zero before the equality check, so setting -5 while
			// mana is already 0 writes nothing. There is no upper clamp against ManaMax.
			if (value < 0) value = 0;

			if (ManaCurrent.Equals(value))
				return;

			_isCharacteristicsChanged = true;
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "ManaCurrent", value, PhotonViewObject.viewID);

			OnPropertyChanged("ManaCurrent");
		}
	}

	public double ManaMax
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "ManaMax", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			if (ManaMax.Equals(value))
				return;

			_isCharacteristicsChanged = true;
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "ManaMax", value, PhotonViewObject.viewID);
			OnPropertyChanged("ManaMax");
		}
	}

	/// <summary>
	/// The skill level setters write on every assignment with no equality check and raise no
	/// notification, so PropertyChanged listeners are not told about these values.
	/// </summary>
	public int Skill01Level
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "Skill01Level", 0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "Skill01Level", value, PhotonViewObject.viewID);
		}
	}
	public int Skill02Level
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "Skill02Level", 0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "Skill02Level", value, PhotonViewObject.viewID);
		}
	}

	public int Skill03Level
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "Skill03Level", 0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "Skill03Level", value, PhotonViewObject.viewID);
		}
	}

	public int UltimateLevel
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "UltimateLevel", 0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "UltimateLevel", value, PhotonViewObject.viewID);
		}
	}

	/// <summary>
	/// Exp writes and notifies on every assignment, even when the value is unchanged, and does not
	/// mark _isCharacteristicsChanged.
	/// </summary>
	public double Exp
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "Exp", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "Exp", value, PhotonViewObject.viewID);
			OnPropertyChanged("Exp");
		}
	}

	/// <summary>
	/// Like Gold, this writes and notifies on every assignment with no change check and no lower
	/// bound, so negative amounts are stored as given.
	/// </summary>
	public int StaticGold
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "StaticGold", 0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "StaticGold", value, PhotonViewObject.viewID);

			OnPropertyChanged("StaticGold");
		}
	}

	public int Gold
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "Gold", 0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "Gold", value, PhotonViewObject.viewID);

			OnPropertyChanged("Gold");
		}
	}

	#region Регистрируемые переменные

	public int Level
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "Level", 0, PhotonViewObject.viewID);
		}
		set
		{
			// The value is stored before the flag and the notification, so handlers that read
			// Level see the new value.
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "Level",
				value, PhotonViewObject.viewID);

			_isCharacteristicsChanged = true;
			OnPropertyChanged("Level");
		}
	}

	/// <summary>
	/// Changing the bonus changes what Strength returns without rewriting the stored base, but only
	/// "StrengthBonuses" is notified. With base 20, raising the bonus from 5 to 8 makes Strength
	/// read 28 while no "Strength" notification fires.
	/// </summary>
	public double StrengthBonuses
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "StrengthBonuses", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "StrengthBonuses",
				value, PhotonViewObject.viewID);

			_isCharacteristicsChanged = true;
			OnPropertyChanged("StrengthBonuses");
		}
	}

	public double Strength
	{
		get
		{
			// The getter returns the stored base strength plus StrengthBonuses, and the setter
			// stores its value less the bonus as the base, so writing back what was read keeps
			// the base. With base 20 and bonus 5, Strength reads 25, and Strength += 2 stores 22.
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "Strength", 0.0, PhotonViewObject.viewID) + StrengthBonuses;
		}
		set
		{
			// The stored base depends on the bonus at the moment of writing. Setting Strength to
			// 30 with bonus 5 stores 25, and a later bonus change leaves that 25 untouched.
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "Strength",
				value - StrengthBonuses, PhotonViewObject.viewID);

			_isCharacteristicsChanged = true;
			OnPropertyChanged("Strength");
		}
	}

	public double Intelligence
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "Intelligence", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "Intelligence", value, PhotonViewObject.viewID);

			_isCharacteristicsChanged = true;
			OnPropertyChanged("Intelligence");
		}
	}

	public double Agility
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "Agility", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "Agility", value, PhotonViewObject.viewID);

			_isCharacteristicsChanged = true;
			OnPropertyChanged("Agility");
		}
	}

	/// <summary>
	/// The three LvlUpper values are stored silently, with no notification and no change flag.
	/// </summary>
	public double StrengthLvlUpper
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "StrengthLvlUpper", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "StrengthLvlUpper", value, PhotonViewObject.viewID);
		}
	}
	public double AgilityLvlUpper
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "AgilityLvlUpper", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "AgilityLvlUpper", value, PhotonViewObject.viewID);
		}
	}
	public double IntelligenceLvlUpper
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "IntelligenceLvlUpper", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "IntelligenceLvlUpper", value, PhotonViewObject.viewID);
		}
	}

	/// <summary>
	/// Base regeneration values notify on each write, but HealthRegenBonuses and ManaRegenBonuses
	/// below do not.
	/// </summary>
	public double BaseHealthRegen
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "BaseHealthRegen", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "BaseHealthRegen", value,
				PhotonViewObject.viewID);

			OnPropertyChanged("BaseHealthRegen");
		}
	}

	public double BaseManaRegen
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "BaseManaRegen", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "BaseManaRegen", value,
				PhotonViewObject.viewID);

			OnPropertyChanged("BaseManaRegen");
		}
	}

	public int AttackMaxAnim
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "AttackMaxAnim", 0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "AttackMaxAnim", value,
				PhotonViewObject.viewID);
		}
	}

	public double HealthRegenBonuses
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "HealthRegenBonuses", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "HealthRegenBonuses", value,
				PhotonViewObject.viewID);
		}
	}

	public double ManaRegenBonuses
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "ManaRegenBonuses", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "ManaRegenBonuses", value, PhotonViewObject.viewID);
		}
	}

	public double SpeedOfMove
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "SpeedOfMove", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			// A raise to more than twice the current speed is refused only when the current speed
			// already exceeds 300. At 350, setting 800 is ignored but 700 is stored. At 200, even
			// 1000 is stored, and decreases are always stored.
			if (value > SpeedOfMove * 2.0f && SpeedOfMove > 300) return;

			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "SpeedOfMove",
				value, PhotonViewObject.viewID);

			OnPropertyChanged("SpeedOfMove");
		}
	}

	public float BaseAttackSpeed
	{
		get
		{
			// The float default makes this getter return a float, unlike the double stats above.
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "BaseAttackSpeed", 0f, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "BaseAttackSpeed", value,
				PhotonViewObject.viewID);
		}
	}

	public float AttackRange
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "AttackRange", 0f, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "AttackRange", value,
				PhotonViewObject.viewID);
		}
	}

	public int MainAttribute
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "MainAttribute", 0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "MainAttribute", value,
				PhotonViewObject.viewID);
		}
	}

	/// <summary>
	/// AttackStrengthMin and AttackStrengthMax are written independently, so nothing here keeps the
	/// minimum at or below the maximum.
	/// </summary>
	public double AttackStrengthMin
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "AttackStrengthMin", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "AttackStrengthMin", value,
				PhotonViewObject.viewID);

			OnPropertyChanged("AttackStrengthMin");
		}
	}
	public double AttackStrengthMax
	{
		get
		{
			return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "AttackStrengthMax", 0.0, PhotonViewObject.viewID);
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "AttackStrengthMax",
				value, PhotonViewObject.viewID);

			OnPropertyChanged("AttackStrengthMax");
		}
	}
	public double StartArmor
	{
		get
		{
			{
				return PhotonHelper.GetCustomPropertyOrDefault(PhotonViewObject.owner, "StartArmor", 0.0, PhotonViewObject.viewID);
			}
		}
		set
		{
			PhotonHelper.UpdateCustomProperty(PhotonViewObject.owner, "StartArmor", value, PhotonViewObject.viewID);

			OnPropertyChanged("StartArmor");
		}
	}

	#endregion

	/// <summary>
	/// Unity calls Start once before the first Update, so anything wired to StartableAction runs
	/// after the component is enabled.
	/// </summary>
	private void Start()
	{
		if (StartableAction != null)
			StartableAction.Invoke();
	}

	private void Update()
	{
		// The owning client already gets notifications from its own setters. Every other client
		// re-raises these four names each frame whether or not the values changed, so handlers
		// must tolerate frequent calls.
		if (PhotonViewObject.isMine) return;

		OnPropertyChanged("HealthMax");
		OnPropertyChanged("ManaMax");
		OnPropertyChanged("ManaCurrent");
		OnPropertyChanged("HealthCurrent");
	}

	/// <summary>
	/// While at least one handler is subscribed, Characteristics is no longer notified directly.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged;

	protected virtual void OnPropertyChanged(string propertyName)
	{
		// Copying the delegate to a local keeps the null check and the call on the same handler
		// list, even if a handler unsubscribes in between.
		var handler = PropertyChanged;
		// Exactly one path runs. With no subscribers, Characteristics receives the event, and it
		// is skipped if it is unassigned or destroyed, through Unity's bool conversion. With
		// subscribers, only they receive it.
		if (handler == null && Characteristics)
			Characteristics.ModelOnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));

		if (handler != null)
			handler(this, new PropertyChangedEventArgs(propertyName));
	}
}
