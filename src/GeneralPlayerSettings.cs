/*
 * Chooses and applies a hero for a networked player. On the owning human client, Start resolves a
 * hero name, applies it through PickHero and broadcasts it over Photon. Remote copies with
 * MainParent are moved under the "ZeroPointPlayers" object, and SetHero applies a received name
 * only on views this client does not own. PickHero copies base stats for the hero code when the
 * level is 0 and resets gold and skills for the owner. For a MainParent setup it also shows the
 * hero model and starts the first level-up.
 */
using UnityEngine;

public class GeneralPlayerSettings : MonoBehaviour
{
	public Transform MainParent;
	public GameObject PickedHero;
	/// <summary>
	/// Hero codes passed between Start, SetHero, PickHero and SetHeroCharacteristics; they serve
	/// only as switch keys inside this class.
	/// </summary>
	private const int Pudge = 0;
	private const int Lina = 1;
	private const int Void = 2;
	private const int Ursa = 3;
	private const int Zeus = 4;
	private PhotonView _photonViewObject;
	private Controller _controller;

	/// <summary>
	/// Unity calls Start once per component, so calling it here repeats hero setup on later enables
	/// whenever the picked character already has a level above 0.
	/// </summary>
	private void OnEnable()
	{
		if (Picker.MainCharacteristics && Picker.MainCharacteristics.Model.Level > 0)
		{
			Start();
		}
	}

	private void Start()
	{
		_controller = GetComponent<Controller>();
		_photonViewObject = GetComponentInParent<PhotonView>();
		// A remote copy with MainParent is re-rooted at the shared zero point; a remote copy
		// without MainParent and an owned bot fall through both branches and get no hero here.
		if (!_photonViewObject.isMine && MainParent)
		{
			transform.parent.SetParent(GameObject.FindGameObjectWithTag("ZeroPointPlayers").transform);
			transform.parent.localPosition = Vector3.zero;
		}
		else if (_photonViewObject.isMine && !_controller.Characteristics.IsBot)
		{
			string heroName = string.Empty;
			// Only a MainParent setup uses the hero chosen in Picker; any other owned setup is
			// always Ursa.
			if (MainParent)
			{
				heroName = Picker.pickedHero;
			}
			else
			{
				heroName = "Ursa";
			}
			// SetHero returns early on owned views, so the owner applies its own pick here.
			switch (heroName)
			{
			case "Pudge":
				PickHero(Pudge);
				break;
			case "Lina":
				PickHero(Lina);
				break;
			case "Void":
				PickHero(Void);
				break;
			case "Ursa":
				PickHero(Ursa);
				break;
			case "Zeus":
				PickHero(Zeus);
				break;
			}
			// AllBuffered replays the pick to players who join later. Any name outside the five
			// names sends an RPC that picks nothing.
			_photonViewObject.RPC("PickHero", PhotonTargets.AllBuffered, heroName);
		}
	}

	/// <summary>
	/// Applies a hero name received from elsewhere; a name outside the five cases changes nothing.
	/// </summary>
	public void SetHero(string hero)
	{
		// The view is looked up lazily because this can be called before Start has cached it; with
		// no PhotonView in the parents the call is dropped.
		if (_photonViewObject == null)
		{
			_photonViewObject = GetComponentInParent<PhotonView>();
			if (_photonViewObject == null)
			{
				return;
			}
		}
		// Only views owned by another client are changed here.
		if (_photonViewObject.isMine)
		{
			return;
		}
		switch (hero)
		{
		case "Pudge":
			PickHero(Pudge);
			break;
		case "Lina":
			PickHero(Lina);
			break;
		case "Void":
			PickHero(Void);
			break;
		case "Ursa":
			PickHero(Ursa);
			break;
		case "Zeus":
			PickHero(Zeus);
			break;
		}
	}

	public void SetHeroCharacteristics(PlayerCharacteristics characteristics, int heroCode)
	{
		// Each case first binds PickedHero to the child named after the hero, under MainParent
		// when set and otherwise under this object; that child must exist, since Find's result is
		// dereferenced directly. An unknown code leaves PickedHero and the stats untouched.
		switch (heroCode)
		{
		case Pudge:
			if (MainParent)
			{
				PickedHero = MainParent.Find("pudge").gameObject;
			}
			else
			{
				PickedHero = transform.Find("pudge").gameObject;
			}
			// Base stats are written only for a level 0 character, so a character that already has
			// levels keeps its current values while its model is still rebound.
			if (characteristics.Model.Level == 0)
			{
				// Every hero starts with 75 mana and 200 health, copied into both the model
				// maximums and the Start values. The cases differ in range, melee flag, main
				// attribute, attack speed, per-level gains, health regen, armor, speed, attributes
				// and damage.
				characteristics.Model.ManaMax = 75.0;
				characteristics.Model.HealthMax = 200.0;
				characteristics.Model.AttackMaxAnim = 2;
				characteristics.Model.AttackRange = 90f;
				characteristics.Model.MainAttribute = 0;
				characteristics.Model.BaseAttackSpeed = 0.59f;
				characteristics.StartManaMax = 75.0;
				characteristics.StartHealthMax = 200.0;
				characteristics.IsMelee = true;
				characteristics.Model.StrengthLvlUpper = 3.5;
				characteristics.Model.AgilityLvlUpper = 1.5;
				characteristics.Model.IntelligenceLvlUpper = 1.5;
				characteristics.Model.BaseHealthRegen = 1.5;
				characteristics.Model.BaseManaRegen = 0.9;
				characteristics.Model.StartArmor = -1.0;
				characteristics.Model.SpeedOfMove = 280.0;
				characteristics.Model.Strength = 25.0;
				characteristics.Model.Intelligence = 14.0;
				characteristics.Model.Agility = 14.0;
				characteristics.Model.AttackStrengthMin = 27.0;
				characteristics.Model.AttackStrengthMax = 33.0;
			}
			break;
		case Lina:
			if (MainParent)
			{
				PickedHero = MainParent.Find("lina").gameObject;
			}
			else
			{
				PickedHero = transform.Find("lina").gameObject;
			}
			if (characteristics.Model.Level == 0)
			{
				characteristics.Model.ManaMax = 75.0;
				characteristics.Model.HealthMax = 200.0;
				characteristics.Model.AttackMaxAnim = 2;
				characteristics.Model.AttackRange = 240f;
				characteristics.Model.MainAttribute = 2;
				characteristics.Model.BaseAttackSpeed = 0.625f;
				characteristics.StartManaMax = 75.0;
				characteristics.StartHealthMax = 200.0;
				characteristics.IsMelee = false;
				characteristics.Model.StrengthLvlUpper = 1.8;
				characteristics.Model.AgilityLvlUpper = 1.5;
				characteristics.Model.IntelligenceLvlUpper = 3.2;
				characteristics.Model.BaseHealthRegen = 1.5;
				characteristics.Model.BaseManaRegen = 0.9;
				characteristics.Model.StartArmor = -1.0;
				characteristics.Model.SpeedOfMove = 295.0;
				characteristics.Model.Strength = 20.0;
				characteristics.Model.Intelligence = 28.0;
				characteristics.Model.Agility = 16.0;
				characteristics.Model.AttackStrengthMin = 18.0;
				characteristics.Model.AttackStrengthMax = 30.0;
			}
			break;
		case Void:
			if (MainParent)
			{
				PickedHero = MainParent.Find("void").gameObject;
			}
			else
			{
				PickedHero = transform.Find("void").gameObject;
			}
			if (characteristics.Model.Level == 0)
			{
				characteristics.Model.ManaMax = 75.0;
				characteristics.Model.HealthMax = 200.0;
				characteristics.Model.AttackMaxAnim = 2;
				characteristics.Model.AttackRange = 90f;
				characteristics.Model.MainAttribute = 1;
				characteristics.Model.BaseAttackSpeed = 0.59f;
				characteristics.StartManaMax = 75.0;
				characteristics.StartHealthMax = 200.0;
				characteristics.IsMelee = true;
				characteristics.Model.StrengthLvlUpper = 2.1;
				characteristics.Model.AgilityLvlUpper = 2.8;
				characteristics.Model.IntelligenceLvlUpper = 1.5;
				characteristics.Model.BaseHealthRegen = 2.0;
				characteristics.Model.BaseManaRegen = 0.9;
				characteristics.Model.StartArmor = 0.0;
				characteristics.Model.SpeedOfMove = 295.0;
				characteristics.Model.Strength = 24.0;
				characteristics.Model.Intelligence = 15.0;
				characteristics.Model.Agility = 23.0;
				characteristics.Model.AttackStrengthMin = 33.0;
				characteristics.Model.AttackStrengthMax = 39.0;
			}
			break;
		case Ursa:
			if (MainParent)
			{
				PickedHero = MainParent.Find("ursa").gameObject;
			}
			else
			{
				PickedHero = transform.Find("ursa").gameObject;
			}
			if (characteristics.Model.Level == 0)
			{
				characteristics.Model.ManaMax = 75.0;
				characteristics.Model.HealthMax = 200.0;
				characteristics.Model.AttackMaxAnim = 2;
				characteristics.Model.AttackRange = 90f;
				characteristics.Model.MainAttribute = 1;
				characteristics.Model.BaseAttackSpeed = 0.59f;
				characteristics.StartManaMax = 75.0;
				characteristics.StartHealthMax = 200.0;
				characteristics.IsMelee = true;
				characteristics.Model.StrengthLvlUpper = 3.3;
				characteristics.Model.AgilityLvlUpper = 2.1;
				characteristics.Model.IntelligenceLvlUpper = 1.5;
				characteristics.Model.BaseHealthRegen = 2.0;
				characteristics.Model.BaseManaRegen = 0.9;
				characteristics.Model.StartArmor = 3.0;
				characteristics.Model.SpeedOfMove = 310.0;
				characteristics.Model.Strength = 23.0;
				characteristics.Model.Intelligence = 16.0;
				characteristics.Model.Agility = 18.0;
				characteristics.Model.AttackStrengthMin = 24.0;
				characteristics.Model.AttackStrengthMax = 28.0;
			}
			break;
		case Zeus:
			if (MainParent)
			{
				PickedHero = MainParent.Find("zeus").gameObject;
			}
			else
			{
				PickedHero = transform.Find("zeus").gameObject;
			}
			if (characteristics.Model.Level == 0)
			{
				characteristics.Model.ManaMax = 75.0;
				characteristics.Model.HealthMax = 200.0;
				characteristics.Model.AttackMaxAnim = 1;
				characteristics.Model.AttackRange = 140f;
				characteristics.Model.MainAttribute = 2;
				characteristics.Model.BaseAttackSpeed = 0.59f;
				characteristics.StartManaMax = 75.0;
				characteristics.StartHealthMax = 200.0;
				characteristics.IsMelee = false;
				characteristics.Model.StrengthLvlUpper = 2.1;
				characteristics.Model.AgilityLvlUpper = 1.2;
				characteristics.Model.IntelligenceLvlUpper = 2.7;
				characteristics.Model.BaseHealthRegen = 1.5;
				characteristics.Model.BaseManaRegen = 0.9;
				characteristics.Model.StartArmor = 0.0;
				characteristics.Model.SpeedOfMove = 300.0;
				characteristics.Model.Strength = 21.0;
				characteristics.Model.Intelligence = 20.0;
				characteristics.Model.Agility = 11.0;
				characteristics.Model.AttackStrengthMin = 33.0;
				characteristics.Model.AttackStrengthMax = 41.0;
			}
			break;
		}
	}

	/// <summary>
	/// Requires _photonViewObject to be set, which Start or SetHero does before calling this.
	/// </summary>
	public void PickHero(int heroCode)
	{
		PlayerCharacteristics characteristics = GetComponent<PlayerCharacteristics>();
		SetHeroCharacteristics(characteristics, heroCode);
		// Owner-side reset to 625 gold and every skill at -1. This runs for any setup without
		// MainParent, and for a MainParent setup only when the level is still 0.
		if (!MainParent || characteristics.Model.Level == 0)
		{
			if (_photonViewObject.isMine)
			{
				characteristics.Model.Gold = 625;
				characteristics.Model.Skill01Level = -1;
				characteristics.Model.Skill02Level = -1;
				characteristics.Model.Skill03Level = -1;
				characteristics.Model.UltimateLevel = -1;
				characteristics.Model.HealthRegenBonuses = 0.0;
			}
		}
		// A MainParent setup shows the picked model on every client; only the owner also drives
		// the skill picker, takes its audio from the model and plays "Create".
		if (MainParent)
		{
			PickedHero.SetActive(value: true);
			if (_photonViewObject.isMine)
			{
				// Uses the name stored in Picker rather than heroCode.
				SkillPicker.SkillPickerScript.Pick(Picker.pickedHero);
				_controller.PlayerAudio = PickedHero.GetComponent<PlayerAudio>();
				_controller.PlayerAudio.PlaySound("Create");
				// A character with levels but no skill above -1 is treated as new. Example: Level
				// 3 with all four skills at -1 becomes 0 here, then 1 below, and LevelsToUp rises
				// by one before StartLevelUp runs.
				if (characteristics.Model.Level > 0 && characteristics.Model.Skill01Level == -1 && characteristics.Model.Skill02Level == -1 && characteristics.Model.Skill03Level == -1 && characteristics.Model.UltimateLevel == -1)
				{
					characteristics.Model.Level = 0;
				}
				if (characteristics.Model.Level == 0)
				{
					characteristics.Model.Level = 1;
					SkillPicker.SkillPickerScript.LevelsToUp++;
					SkillPicker.SkillPickerScript.StartLevelUp();
				}
			}
		}
	}
}
