/*
 * Keeps a networked unit's stats in step with its on-screen display and runs its level,
 * regeneration and combat math. The inspector-assigned CharacteristicsModel raises
 * PropertyChanged, and ModelOnPropertyChanged routes each property name to HUD text, the owner's
 * health and mana sliders, the bar over the unit's head, or derived recalculation. Only the Photon
 * owner levels up, regenerates and rescales max health and mana, and level changes reach other
 * clients through a buffered RPC. FixedUpdate lazily finds the HUD and builds the over-head bar on
 * the first alive tick, then moves the bar and rebuilds it after death or a team switch.
 */
using System;
using System.Collections.Generic;

using System.Collections;

using System.ComponentModel;


using UnityEngine;

using UnityEngine.SceneManagement;

using UnityEngine.Purchasing;

using UnityEngine.UI;


using ExitGames.Client.Photon;
using PhotonHashtable = System.Collections.Generic.Dictionary<object, object>;
using HashT = ExitGames.Client.Photon.Hashtable;


public class PlayerCharacteristics : MonoBehaviour
{
	/// <summary>
	/// Base maximum health before strength is added; RecalculateHealth also treats a HealthMax
	/// still equal to this value as a fresh unit and refills it.
	/// </summary>
	public double StartHealthMax = 200d;
	/// <summary>
	/// Base maximum mana before intelligence is added; it plays the same fresh-unit role in
	/// RecalculateMana.
	/// </summary>
	public double StartManaMax = 75d;
	/// <summary>
	/// Experience needed for the next level; 200 matches the level-1 result of
	/// CalculateMaxExpCount, (1 + 1) * 100.
	/// </summary>
	private int _maxExpCount = 200;
	public CharacteristicsModel Model;

	public GeneralNPCScript GeneralNPC;

	int _lastLevel;

	public GameObject Vision;

	public bool IsMelee; //ближний бой

	public GameObject HBEnemy;
	public GameObject HB;
	public GameObject HBEnemyCreep;
	public GameObject HBCreep;

	public bool IsSentinel; //true - Sentinel false spectator или нейтральные
	public bool IsCreep; //true есть крип или нет
	public bool IsBot;

	public Renderer MainRenderer;

	public Func<GameObject, double> GetAdditionalDynamicDamage = null;
	/// <summary>
	/// When set, its result replaces the armor multiplier that GetArmorMultiplier computes; it is
	/// not combined with it.
	/// </summary>
	public Func<double> GetAdditionalDynamicArmor = null;

	public float UppedSpeedOfAttack = 0f;

	private Image _expOnLevel;

	private Text _healthBar;
	private Text _manaBar;
	private Text _healthRegenText;
	private Text _manaRegenText;

	private Slider _healthBarSlider;
	private Slider _manaBarSlider;


	private Slider _healthBarOverMeSlider;
	private Slider _manaBarOverMeSlider;
	private Text _healthBarOverMeSliderLevel;
	private RectTransform _healthBarOverMe;


	private Text _levelText;
	private Text _strengthText;
	private Text _agilityText;
	private Text _intelligenceText;
	private Text _damageText;
	private Text _speedText;
	private Text _armorText;

	private Text _killsText;
	private Text _goldText;
	private Text _deathsText;
	private Text _assistsText;

	private RectTransform _canvasRect;
	private Vector2 uiOffset;

	/// <summary>
	/// False until FixedUpdate has built the over-head bar; it is cleared again once that bar is
	/// destroyed, so setup runs anew.
	/// </summary>
	private bool _isStarted;

	private PhotonView _photonViewObject;

	private SkillPicker _skillPickerScript;
	private Controller _controller;

	/// <summary>
	/// Time.time of the last regeneration tick, used by Regen to space ticks a third of a second
	/// apart.
	/// </summary>
	private float _lastRegenTime;

	/// <summary>
	/// Picker.TeamIndex at the time the over-head bar was built, used to pick friendly or enemy
	/// prefabs and to notice a team switch.
	/// </summary>
	private int _settedTeam;

	void Start()
	{
		// Model must already be assigned, and HUD updates only flow after this subscription.
		Model.PropertyChanged += new PropertyChangedEventHandler(this.ModelOnPropertyChanged);

	}
	/// <summary>
	/// Dispatches on the property name string, so a renamed model property silently stops updating
	/// its display. Owner-only HUD fields are null on other clients, which is why each branch
	/// checks isMine and null before writing.
	/// </summary>
	public void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
	{

		string property = e.PropertyName;
		switch (property)
		{
			#region Health
			case "HealthCurrent":
				{
					if (_photonViewObject.isMine && _healthBar != null && !IsCreep)
					{
						_healthBar.text = Convert.ToInt32(Model.HealthCurrent) + " / " + Convert.ToInt32(Model.HealthMax);
						_healthBarSlider.value = Convert.ToSingle(Model.HealthCurrent);
					}
					if (_healthBarOverMeSlider != null)
					{
						// Syncs the over-head bar, which exists on every client, while the HUD
						// slider above is updated only for the owner.
						if (!_healthBarOverMeSlider.value.Equals(Convert.ToInt32(Model.HealthCurrent)))
						{
							_healthBarOverMeSlider.value = Convert.ToInt32(Model.HealthCurrent);
						}
					}
				}
				break;
			case "HealthMax":
				{
					if (_photonViewObject.isMine && _healthBarSlider != null && !IsCreep)
					{
						_healthBar.text = Convert.ToInt32(Model.HealthCurrent) + " / " + Convert.ToInt32(Model.HealthMax);
						_healthBarSlider.maxValue = Convert.ToSingle(Model.HealthMax);
					}
					if (_healthBarOverMeSlider != null)
					{
						if (!_healthBarOverMeSlider.maxValue.Equals(Convert.ToInt32(Model.HealthMax)))
						{
							_healthBarOverMeSlider.maxValue = Convert.ToInt32(Model.HealthMax);
						}
					}
				}
				break;
			#endregion
			#region Mana
			case "ManaCurrent":
				{
					if (_photonViewObject.isMine && _manaBarSlider != null && !IsCreep)
					{
						_manaBar.text = Convert.ToInt32(Model.ManaCurrent) + " / " + Convert.ToInt32(Model.ManaMax);
						_manaBarSlider.value = Convert.ToSingle(Model.ManaCurrent);
					}
					if (_manaBarOverMeSlider != null)
					{
						if (!_manaBarOverMeSlider.value.Equals(Convert.ToInt32(Model.ManaCurrent)))
						{
							_manaBarOverMeSlider.value = Convert.ToInt32(Model.ManaCurrent);
						}
					}
				}
				break;
			case "ManaMax":
				{
					if (_photonViewObject.isMine && _manaBar != null && !IsCreep)
					{
						_manaBar.text = Convert.ToInt32(Model.ManaCurrent) + " / " + Convert.ToInt32(Model.ManaMax);
						_manaBarSlider.maxValue = Convert.ToSingle(Model.ManaMax);
					}
					if (_manaBarOverMeSlider != null)
					{
						if (!_manaBarOverMeSlider.maxValue.Equals(Convert.ToInt32(Model.ManaMax)))
						{
							_manaBarOverMeSlider.maxValue = Convert.ToInt32(Model.ManaMax);
						}
					}
				}
				break;
			#endregion
			#region Exp
			case "Exp":
				{
					if (_photonViewObject.isMine)
					{
						if (!IsCreep && _expOnLevel != null)
						{
							// Fill runs from 0 to 1, for example 100 exp of a 200 threshold gives
							// a half-filled bar.
							_expOnLevel.fillAmount = Convert.ToSingle(Model.Exp / _maxExpCount);
						}

						// Levelling happens only on the owning client. Setting Model.Level fires
						// "Level", which sends SetLevelUp to everyone and recomputes _maxExpCount.
						if (Model.Exp >= _maxExpCount)
						{
							// Level 25 is the cap: the handler returns without subtracting, so
							// experience keeps building up there.
							if (Model.Level == 25)
							{
								return;
							}

							// The threshold is saved before the "Level" handler raises it, so
							// only the old threshold is subtracted. For example, 230 exp at level
							// 1 with a threshold of 200 leaves 30. Writing Exp again re-enters
							// this case, so a large gain can level up several times in a row.
							int oldMaxExpCount = _maxExpCount;
							Model.Level++;
							if (!IsCreep)
							{
								_skillPickerScript.LevelsToUp++;
								_skillPickerScript.StartLevelUp();
							}
							
							// The "Level" handler recomputes the threshold only for non-creeps or
							// bots, so this call covers creeps as well.
							CalculateMaxExpCount();
							Model.Exp = Model.Exp - oldMaxExpCount;
						}
					}
				}
				break;
			#endregion
			#region Gold
			case "StaticGold":
				{
					if (_photonViewObject.isMine && !IsCreep && _goldText != null)
					{
						_goldText.text = (Model.Gold + Model.StaticGold).ToString();
					}
				}
				break;
			case "Gold":
				{
					if (_photonViewObject.isMine)
					{
						// Writing 0 re-enters this case once with a non-negative value, which then
						// refreshes the gold text.
						if (Model.Gold < 0)
						{
							Model.Gold = 0;
						}

						if (!IsCreep && _goldText != null)
						{
							// Shown gold is the sum of both pools, for example 150 Gold and 300
							// StaticGold displays 450.
							_goldText.text = (Model.Gold + Model.StaticGold).ToString();
						}
					}
				}
				break;
			#endregion
			#region Level
			case "Level":
				{
					// Bots send the RPC whether or not this client owns them; AllBuffered also
					// delivers the level to clients that join later.
					if ((_photonViewObject.isMine && !IsCreep) || IsBot)
					{
						_photonViewObject.RPC("SetLevelUp", PhotonTargets.AllBuffered);
						CalculateMaxExpCount();
					}

				}
				break;
			#endregion
			#region Strength
			case "StrengthBonuses":
				{
					if (_photonViewObject.isMine)
					{
						// Attribute bonuses change strength, so max health is rescaled by the same
						// rule as a base strength change.
						RecalculateHealth();
						if (!IsCreep && _strengthText != null)
						{
							_strengthText.text = Convert.ToInt32(Model.Strength).ToString();
						}
					}
				}
				break;
			case "Strength":
				{
					if (_photonViewObject.isMine)
					{
						RecalculateHealth();
						if (!IsCreep && _strengthText != null)
						{
							_strengthText.text = Convert.ToInt32(Model.Strength).ToString();
						}
						if (!IsCreep && _healthRegenText)
						{
							_healthRegenText.text = "+" + System.Math.Round(GetHPRegen(), 2);
						}
						// Shown damage includes the main attribute through CalculateDamageUpper,
						// so the attack bounds are written back to themselves; the
						// AttackStrengthMin and AttackStrengthMax cases redraw the damage text
						// whenever the model raises a change for that write.
						Model.AttackStrengthMin = Model.AttackStrengthMin;
						Model.AttackStrengthMax = Model.AttackStrengthMax;
					}
				}
				break;
			#endregion
			#region Intelligence
			case "Intelligence":
				{
					if (_photonViewObject.isMine)
					{
						RecalculateMana();
						if (!IsCreep && _intelligenceText != null)
						{
							_intelligenceText.text = Convert.ToInt32(Model.Intelligence).ToString();
						}

						if (_photonViewObject && _photonViewObject.isMine && !IsCreep && _manaRegenText)
						{
							_manaRegenText.text = "+" + System.Math.Round(GetManaRegen(), 2);
						}
						Model.AttackStrengthMin = Model.AttackStrengthMin;
						Model.AttackStrengthMax = Model.AttackStrengthMax;
					}
				}
				break;
			#endregion
			#region Agility
			case "Agility":
				{
					if (_photonViewObject.isMine)
					{
						if (!IsCreep && _agilityText != null)
						{
							_agilityText.text = Convert.ToInt32(Model.Agility).ToString();
						}
						// Armor grows with agility.
						if (!IsCreep && _armorText != null)
						{
							_armorText.text = Convert.ToInt32(GetGeneralArmor()).ToString();
						}
						Model.AttackStrengthMin = Model.AttackStrengthMin;
						Model.AttackStrengthMax = Model.AttackStrengthMax;
					}
				}
				break;
			#endregion
			case "BaseHealthRegen":
				{
					if (_photonViewObject.isMine && _healthRegenText)
					{
						_healthRegenText.text = "+" + System.Math.Round(GetHPRegen(), 2);
					}
				}
				break;
			case "BaseManaRegen":
				{
					if (_photonViewObject.isMine && _manaRegenText)
					{
						_manaRegenText.text = "+" + System.Math.Round(GetManaRegen(), 2);
					}
				}
				break;
			#region Speed
			case "SpeedOfMove":
				{
					if (_photonViewObject.isMine && _speedText != null)
					{
						_speedText.text = Model.SpeedOfMove.ToString();
					}
				}
				break;
			#endregion
			#region DamageMin
			case "AttackStrengthMin":
				{
					if (_photonViewObject.isMine && _damageText != null)
					{
						// Equals (min + max) / 2 plus the main-attribute bonus: min 40, max 50 and
						// bonus 20 show 65.
						_damageText.text = Math.Round((Model.AttackStrengthMin + CalculateDamageUpper() + Model.AttackStrengthMax + CalculateDamageUpper()) / 2, 1).ToString();
					}
				}
				break;
			#endregion
			#region DamageMax
			case "AttackStrengthMax":
				{
					if (_photonViewObject.isMine && _damageText != null)
					{
						_damageText.text = Math.Round((Model.AttackStrengthMin + CalculateDamageUpper() + Model.AttackStrengthMax + CalculateDamageUpper()) / 2, 1).ToString();
					}
				}
				break;
			#endregion
			case "StartArmor":
				{
					if (_photonViewObject.isMine && _armorText != null)
					{
						_armorText.text = Convert.ToInt32(GetGeneralArmor()).ToString();
					}
				}
				break;
		}
	}

	void OnEnable()
	{
		// Controller is read every FixedUpdate for IsDie, so it must sit on the same object.
		_controller = GetComponent<Controller>();

		// The PhotonView may sit on a parent object; every ownership check in this class goes
		// through it.
		_photonViewObject = GetComponentInParent<PhotonView>();

		if (_photonViewObject.isMine && !IsCreep)
		{
			GeneralNPC.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// A caller-supplied healthMax other than -1 skips the rescale and only applies the full-health
	/// rule.
	/// </summary>
	public void RecalculateHealth(int healthMax = -1)
	{
		// Captured before HealthMax changes: a unit whose maximum is still the start value is
		// refilled to full after the rescale.
		bool isEquals = Model.HealthMax.Equals(StartHealthMax);

		if (healthMax == -1)
		{
			// Strength gives 22.5 health per point when it is the main attribute (0) and 18
			// otherwise; strength 20 as main gives 200 + 450 = 650.
			double newHealthMax = StartHealthMax + 
				Model.Strength * (Model.MainAttribute == 0 ? 22.5 : 18d);
			
			double historyHealthMax = Model.HealthMax;
			
			Model.HealthMax = newHealthMax;
			// Shifting current health by the change in maximum keeps the missing amount the same:
			// 500 of 650 becomes 545 of 695.
			Model.HealthCurrent += newHealthMax - historyHealthMax;
		}

		if (isEquals)
		{
			Model.HealthCurrent = Model.HealthMax;
		}
	}

	public void RecalculateMana(int manaMax = -1)
	{
		bool isEquals = Model.ManaMax.Equals(StartManaMax);

		if (manaMax == -1)
		{
			// Intelligence gives 15 mana per point when it is the main attribute (2) and 12
			// otherwise; intelligence 10 not as main gives 75 + 120 = 195.
			double newManaMax = StartManaMax + Model.Intelligence * (Model.MainAttribute == 2 ? 15 : 12);
			double historyManaMax = Model.ManaMax;
			Model.ManaMax = newManaMax;

			Model.ManaCurrent += newManaMax - historyManaMax;
		}

		if (isEquals)
		{
			Model.ManaCurrent = Model.ManaMax;
		}
	}

	private void SetTeamBar()
	{
		GameObject barPrefab = null;
		// Friendly when the unit's side matches the local team index, Sentinel with team 0 or the
		// other side with team 1; every other case gets enemy prefabs.
		if (IsSentinel && _settedTeam == 0 || !IsSentinel && _settedTeam == 1)
		{
			if (IsCreep && !IsBot)
			{
				barPrefab = HBCreep;
			}
			else
			{
				barPrefab = HB;
			}
		}
		else
		{
			if (IsCreep && !IsBot)
			{
				barPrefab = HBEnemyCreep;
			}
			else
			{
				barPrefab = HBEnemy;
			}
		}

		if (barPrefab != null)
		{
			// The name is written into the prefab before it is copied, so the clone carries it;
			// bots show a localized label instead of an owner nickname.
			if (!IsCreep || IsBot)
			{
				Transform textBox = barPrefab.transform.Find("NickName"); // имя
				textBox.GetComponent<Text>().text = IsBot ? LocalizationManager.Instance.GetLocalizedValue("bot") : _photonViewObject.owner.NickName;
			}


			barPrefab.SetActive(true);
			// The copy holds both the slider and the RectTransform, so destroying the slider's
			// GameObject removes the whole bar.
			GameObject tmpGoForCopy = GameObject.Instantiate(barPrefab);

			_healthBarOverMe = tmpGoForCopy.GetComponent<RectTransform>();
			_healthBarOverMeSlider = tmpGoForCopy.GetComponent<Slider>();
			_healthBarOverMeSlider.maxValue = Convert.ToInt32(Model.HealthMax);
			_healthBarOverMeSlider.value = Convert.ToInt32(Model.HealthCurrent);

			_healthBarOverMeSliderLevel = tmpGoForCopy.GetComponentInChildren<Text>();
			if (_healthBarOverMeSliderLevel)
			{
				_healthBarOverMeSliderLevel.text = Model.Level.ToString();
			}

			// Only bar prefabs with an "MB" child get an over-head mana slider; otherwise that
			// field stays null and mana updates skip it.
			Transform manaImageTransform = tmpGoForCopy.transform.Find("MB");
			if (manaImageTransform != null)
			{
				_manaBarOverMeSlider = manaImageTransform.GetComponent<Slider>();
				_manaBarOverMeSlider.maxValue = Convert.ToInt32(Model.ManaMax);
				_manaBarOverMeSlider.value = Convert.ToInt32(Model.ManaCurrent);
			}

			GameObject barGUI = GameObject.Find("BarsGUI");
			_canvasRect = barGUI.GetComponent<RectTransform>();
			// The bar lives under the BarsGUI canvas, whose size FixedUpdate uses to turn screen
			// points into anchored positions.
			_healthBarOverMe.SetParent(barGUI.transform);
		}
	}

	/// <summary>
	/// Runs once, on the owning non-creep during first setup; it finds HUD objects by name, so a
	/// renamed scene object throws here.
	/// </summary>
	private void FindHudElements()
	{
		_goldText = GameObject.Find("Gold").transform.Find("GoldValue").GetComponent<Text>();
		_goldText.text = Model.Gold.ToString();

		GameObject preStatsObj = GameObject.Find("Stats");
		_levelText = preStatsObj.transform.Find("Level").GetComponentInChildren<Text>();
		_levelText.text = Model.Level.ToString();

		_expOnLevel = preStatsObj.transform.Find("Exp").Find("Filled").GetComponentInChildren<Image>();
		_expOnLevel.fillAmount = Convert.ToSingle(Model.Exp / _maxExpCount);

		_killsText = preStatsObj.transform.Find("Kills").Find("KillsValue").GetComponent<Text>();
		_deathsText = preStatsObj.transform.Find("Deaths").Find("DeathsValue").GetComponent<Text>();
		_assistsText = preStatsObj.transform.Find("Assists").Find("AssistsValue").GetComponent<Text>();
		_strengthText = preStatsObj.transform.Find("Strength").Find("StrengthValue").GetComponent<Text>();
		_strengthText.text = Convert.ToInt32(Model.Strength).ToString();

		_agilityText = preStatsObj.transform.Find("Agility").Find("AgilityValue").GetComponent<Text>();
		_agilityText.text = Convert.ToInt32(Model.Agility).ToString();

		_intelligenceText = preStatsObj.transform.Find("Intelligence").Find("IntelligenceValue").GetComponent<Text>();
		_intelligenceText.text = Convert.ToInt32(Model.Intelligence).ToString();


		_damageText = preStatsObj.transform.Find("Attack").Find("AttackValue").GetComponent<Text>();
		_damageText.text = Convert.ToInt32((Model.AttackStrengthMin + CalculateDamageUpper() + Model.AttackStrengthMax + CalculateDamageUpper()) / 2).ToString();
		//speed
		_speedText = preStatsObj.transform.Find("Speed").Find("SpeedValue").GetComponent<Text>();
		_speedText.text = Model.SpeedOfMove.ToString();

		_armorText = preStatsObj.transform.Find("Shield").Find("ShieldValue").GetComponent<Text>();
		_armorText.text = Convert.ToInt32(GetGeneralArmor()).ToString();
	}

	void FixedUpdate()
	{
		// The skill picker is picked up from a static field as soon as it exists, since it may
		// appear after this unit.
		if (!_skillPickerScript && SkillPicker.SkillPickerScript != null)
		{
			_skillPickerScript = SkillPicker.SkillPickerScript;
		}

		// Vision is on only for units on the local player's side, with TeamIndex 0 meaning
		// Sentinel, and it toggles when either side changes.
		if (!Vision.activeSelf && IsSentinel == (Picker.TeamIndex == 0))
		{
			Vision.SetActive(true);
		}
		else if (Vision.activeSelf && IsSentinel != (Picker.TeamIndex == 0))
		{
			Vision.SetActive(false);
		}

		if (_controller.IsDie)
		{
			if (_healthBarOverMeSlider != null)
			{
				// Destroying the bar while dead makes _healthBarOverMe null, so the first live
				// tick after respawn clears _isStarted and rebuilds it.
				Destroy(_healthBarOverMeSlider.gameObject);
			}

			return;
		}

		if (_photonViewObject.isMine)
		{
			if (!IsCreep || IsBot)
			{
				Regen();
			}
		}

		if (!_isStarted)
		{
			// The renderer under the FogCoverable child drives the bar's visibility below, hiding
			// it when fog hides the unit.
			MainRenderer = transform.GetComponentInChildren<FogCoverable>().gameObject.GetComponent<Renderer>();
			if (_photonViewObject && _photonViewObject.isMine && !IsCreep)
			{
				GameObject healthTextMain = GameObject.Find("HealthTextMain");
				if (healthTextMain != null)
				{
					_healthBarSlider = healthTextMain.GetComponentInParent<Slider>();
					_healthBarSlider.maxValue = Convert.ToInt32(Model.HealthMax);
					_healthBarSlider.value = Convert.ToInt32(Model.HealthCurrent);

					_healthBar = healthTextMain.GetComponent<Text>();
					_healthBar.text = Convert.ToInt32(Model.HealthCurrent) + " / " + Convert.ToInt32(Model.HealthMax);

					_healthRegenText = GameObject.Find("HealthRegen").GetComponent<Text>();
					_healthRegenText.text = "+" + System.Math.Round(GetHPRegen(), 2);
				}

				GameObject manaTextMain = GameObject.Find("ManaTextMain");
				if (manaTextMain != null)
				{
					_manaBarSlider = manaTextMain.GetComponentInParent<Slider>();
					_manaBarSlider.maxValue = Convert.ToInt32(Model.ManaMax);
					_manaBarSlider.value = Convert.ToInt32(Model.ManaCurrent);

					_manaBar = manaTextMain.GetComponent<Text>();
					_manaBar.text = Convert.ToInt32(Model.ManaCurrent) + " / " + Convert.ToInt32(Model.ManaMax);

					_manaRegenText = GameObject.Find("ManaRegen").GetComponent<Text>();
					_manaRegenText.text = "+" + System.Math.Round(GetManaRegen(), 2);
				}
				FindHudElements();
			}

			_settedTeam = Picker.TeamIndex;
			SetTeamBar();
			_isStarted = true;
		}
		else
		{
			// Only units owned by other clients rebuild their bar when the local team changes,
			// because friend or enemy depends on the viewer.
			if (!_photonViewObject.isMine && Picker.TeamIndex != _settedTeam)
			{
				_settedTeam = Picker.TeamIndex;
				if (_healthBarOverMeSlider != null)
				{
					Destroy(_healthBarOverMeSlider.gameObject);
				}
				SetTeamBar();
			}

			if (_healthBarOverMe != null)
			{
				// World units above the pivot: 3 for the player's own hero, 5 for everything else.
				int upper = !IsCreep && !IsBot && _photonViewObject.isMine ? 3 : 5;
				Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Picker.MainCamera, new Vector3(transform.position.x, transform.position.y + upper, transform.position.z));
				// Subtracting half the canvas size moves the origin from the screen's bottom-left
				// corner to the canvas centre, for example a 1920x1080 canvas maps screen (960,
				// 540) to (0, 0).
				_healthBarOverMe.anchoredPosition = screenPosition - _canvasRect.sizeDelta / 2f;
			}
			else
			{
				_isStarted = false;
			}

			if (_healthBarOverMeSlider != null)
			{
				if (_healthBarOverMeSlider.gameObject.activeSelf != MainRenderer.enabled)
				{
					_healthBarOverMeSlider.gameObject.SetActive(MainRenderer.enabled);
				}
			}
		}



	}

	private double GetManaRegen()
	{
		// Each point of intelligence adds 2% to the per-second rate: intelligence 10 multiplies
		// base plus bonuses by 1.2.
		double regen = (Model.BaseManaRegen + Model.ManaRegenBonuses) * (1 + (Model.Intelligence * 0.02));
		return regen;
	}

	private double GetHPRegen()
	{
		// Each point of strength adds 1/140 to the multiplier: strength 28 multiplies base plus
		// bonuses by 1.2.
		double regen = (Model.BaseHealthRegen + Model.HealthRegenBonuses) * (1 + Model.Strength * 0.007142857142857143);
		return regen;
	}

	/// <summary>
	/// Ticks three times a second and adds a third of the per-second rate each time. Each write
	/// fires PropertyChanged, which updates the bars.
	/// </summary>
	public void Regen()
	{
		if (Time.time >= _lastRegenTime + 0.3333333333333333)
		{
			if (Model.HealthCurrent < Model.HealthMax)
			{
				Model.HealthCurrent += GetHPRegen() * 0.3333333333333333;
			}
			if (Model.HealthCurrent > Model.HealthMax)
			{
				Model.HealthCurrent = Model.HealthMax;
			}

			if (Model.ManaCurrent < Model.ManaMax)
			{
				Model.ManaCurrent += GetManaRegen() * 0.3333333333333333;
			}
			if (Model.ManaCurrent > Model.ManaMax)
			{
				Model.ManaCurrent = Model.ManaMax;
			}
			_lastRegenTime = Time.time;
		}
	}

	public void OnDestroy()
	{
		if (_healthBarOverMeSlider != null)
		{
			Destroy(_healthBarOverMeSlider.gameObject);
		}
	}

	#region калькуляторы
	public double GetGeneralArmor()
	{
		return Model.StartArmor + (Model.Agility * 0.16666666666666666);
	}

	public double GetArmorMultiplier()
	{
		double armor = GetGeneralArmor();
		// Armor 6 gives 1 - 0.3 / 1.3, about 0.77 of incoming damage. Negative armor uses the
		// absolute value in the denominator, so armor -6 gives about 1.23.
		double armorMultiplier = 1d - ((0.05 * armor) / (1 + (0.05 * Mathf.Abs(Convert.ToSingle(armor)))));
		return GetAdditionalDynamicArmor != null ? GetAdditionalDynamicArmor.Invoke() : armorMultiplier;
	}

	public double GetDamage()
	{
		double damage = 0;
		// The float overload of Random.Range includes both ends, and the main-attribute bonus is
		// added on top: 40 to 50 with strength 20 as main gives 60 to 70.
		damage = UnityEngine.Random.Range(Convert.ToSingle(Model.AttackStrengthMin), Convert.ToSingle(Model.AttackStrengthMax));
		damage = damage + CalculateDamageUpper();



		return damage;
	}
	#endregion



	#region Вспомогательные функции

	/// <summary>
	/// Считает добавку на урон атаки, выбранным атрибутом на начало прокачки
	/// </summary>
	private double CalculateDamageUpper()
	{
		double result = 0;
		// An unknown MainAttribute leaves the bonus at 0.
		switch (Model.MainAttribute)
		{
			case 0:
				result = Model.Strength;
				break;
			case 1:
				result = Model.Agility;
				break;
			case 2:
				result = Model.Intelligence;
				break;
		}

		return result;
	}

	/// <summary>
	/// Функция увеличения значения у полей убийств, смертей, помощь указанного типа
	/// </summary>
	/// <param name="type">Тип значения, которое нужно увеличить kill - убийства, death - смерти, assist - помощь</param>
	public void IncreaseValue(string type)
	{
		// These texts are set only on the owning hero's client, so elsewhere the call does
		// nothing; an unknown type string is ignored as well.
		if (!_killsText || !_deathsText || !_assistsText)
		{
			return;
		}

		switch (type)
		{
			case "kill":
				// The counter is parsed back from the displayed text, so that text must stay a
				// plain integer.
				_killsText.text = (Convert.ToInt32(_killsText.text) + 1).ToString();
				break;
			case "death":
				_deathsText.text = (Convert.ToInt32(_deathsText.text) + 1).ToString();
				break;
			case "assist":
				_assistsText.text = (Convert.ToInt32(_assistsText.text) + 1).ToString();
				break;
		}
	}

	/// <summary>
	/// Считает нужное количество опыта для повышения уровня, в зависимост от того, какой уровень сейчас
	/// </summary>
	public void CalculateMaxExpCount()
	{
		int level = Model.Level;
		// Examples: level 3 needs 400, level 8 needs 645, level 14 needs 1225, level 18 needs 1400
		// and level 22 needs 2200; level 25 matches no branch and keeps the previous value.
		if (level <= 5)
		{
			_maxExpCount = (level + 1) * 100;
		}
		else if (level > 5 && level < 11)
		{
			_maxExpCount = 600 + (level - 5) * 15;
		}
		else if (level == 11)
		{
			_maxExpCount = 775;
		}
		else if (level > 11 && level < 17)
		{
			_maxExpCount = 1150 + (level - 11) * 25;
		}
		else if (level >= 17 && level < 20)
		{
			_maxExpCount = 1375 + (level - 17) * 25;
		}
		else if (level >= 20 && level <= 23)
		{
			_maxExpCount = 1600 + (level - 20) * 300;
		}
		else if (level == 24)
		{
			_maxExpCount = 2975;
		}
	}

	/// <summary>
	/// Начисляет прирост атрибутов за уровень и обновляет отображение уровня
	/// </summary>
	public void LevelUp()
	{
		if (_photonViewObject && _photonViewObject.isMine)
		{
			// Level 1 is the starting state, so attribute gains start at level 2. Each write fires
			// the matching handler, which rescales health or mana.
			if (Model.Level > 1)
			{
				Model.Strength += Model.StrengthLvlUpper;
				Model.Agility += Model.AgilityLvlUpper;
				Model.Intelligence += Model.IntelligenceLvlUpper;
			}

			if (!IsCreep || IsBot)
			{
				if (!IsCreep && _levelText)
				{
					_levelText.text = Model.Level.ToString();
				}
			}
		}

		// The over-head level label exists on every client, so it updates even where the unit is
		// not owned.
		if (_healthBarOverMeSliderLevel)
		{
			_healthBarOverMeSliderLevel.text = Model.Level.ToString();
		}
	}
	#endregion
}
