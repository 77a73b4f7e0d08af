/*
 * Drives the skill bar UI for four slots: 0 to 2 are abilities and 3 is the ultimate. Pick enables
 * the chosen hero's four skill components, stores their starter methods in SkillStarters, and sets
 * icons and drag-and-drop flags. Skill scripts mark slots through SkillsActive and start cooldowns
 * with CoolDownForSkill. Update counts cooldowns down in whole seconds and mirrors the active
 * flags into SkillActives images. StartLevelUp shows level-up buttons by hero level and
 * LevelUpSkill spends one point, while FixedUpdate hides the skill buttons whenever Photon is
 * disconnected or outside a room.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillPicker : MonoBehaviour
{
    public GameObject LevelUpActivator;
    public Text LevelUpActivatorText;
    public PhotonConnector PhotonConnectorScript;
    
    // Скрипт загрузчика
    public Picker PickerScript;
    
    // Скрипты дропдаунов
    public List<SkillsDnDManager> SkillsDnDManagers;
    
    // Дроп-данлисты скиллов способностей
    public List<Image> SkillsDnD;
    
    // Иконки скиллов способностей
    public List<Image> Skills;

    // Кнопки вызова скилла способности
    public List<Button> SkillButtons;

    // Схемы активности скиллов способностей
    public List<Image> SkillActives;

    // Скрипт управления состоянием активности слоя с апами
    public List<GameObject> LevelUpLayers;
    
    // Кнопки апа скилла
    public List<Button> LevelUps;
    
    // Индикаторы кулдаунов скиллов способностей
    public List<Text> CoolDowns;

    // Иконка персонажа
    public Image Avatar;
    
    /// <summary>
    /// One starter per slot, indexed like SkillsActive. True means an automatic switch-off and
    /// false a user call, and each skill script decides how to treat it.
    /// </summary>
    public List<Action<bool>> SkillStarters;
    
    // На сколько скиллов можно апнуть
    public int LevelsToUp;

    /// <summary>
    /// Set in Awake to the instance that woke most recently.
    /// </summary>
    public static SkillPicker SkillPickerScript;
    /// <summary>
    /// Written by skill scripts and by StartSkill's callees, and read by Update, which shows or
    /// hides each slot's SkillActives image to match.
    /// </summary>
    [HideInInspector] public List<bool> SkillsActive;

    // Характеристики игрока
    private PlayerCharacteristics _playerCharacteristics;
    
    // Список кулдаунов
    private List<float> _coolDowns;
    
    // Список времени запуска кулдаунов
    private List<float> _coolDownsLastTime;
    
    // Активности слоя с апом скиллов
    public bool IsActiveSkillsLayer;

    /// <summary>
    /// Makes the hide and show passes in FixedUpdate run once per connection change instead of on
    /// every tick.
    /// </summary>
    private bool _isDisconnected;

    // Метод, который активирует слой с апами
    public void ActivateSkillLayers()
    {
        // Toggles the layer state and applies it to every layer, so a call while the layers are
        // shown hides them.
        IsActiveSkillsLayer = !IsActiveSkillsLayer;
        foreach (var layer in LevelUpLayers)
        {
            layer.SetActive(IsActiveSkillsLayer);
        }
    }

    private void Awake()
    {
        SkillPickerScript = this;
        // Exactly four entries, one per slot. Update's second loop also indexes SkillActives by
        // this count.
        SkillsActive = new List<bool>{false, false, false, false};
    }

    private void OnEnable()
    {
        LevelUpActivatorText.text = LocalizationManager.Instance.GetLocalizedValue("level_up");
        // OnEnable rebuilds the starters and resets every cooldown to zero, so re-enabling the
        // component drops running cooldowns.
        SkillStarters = new List<Action<bool>>();

        _coolDowns = new List<float>{0.0f, 0.0f, 0.0f, 0.0f};
        _coolDownsLastTime = new List<float>{0.0f, 0.0f, 0.0f, 0.0f};
    }

    // Метод, который отображает скиллы для героев
    public void Pick(string name)
    {
        // The name must match both a child object and one of the cases below. Any other name
        // leaves SkillStarters empty.
        var pickedChild = transform.Find(name);
        var images = pickedChild.GetComponent<ImagesForNPC>();
        // Cleared so that picking again does not append a second set of starters.
        SkillStarters.Clear();

        switch (name)
        {
            case "Pudge":
                var hookScript = pickedChild.GetComponent<Hook>();
                var rotScript = pickedChild.GetComponent<Rot>();
                var fheapScript = pickedChild.GetComponent<FHeap>();
                var dismemberScript = pickedChild.GetComponent<Dismember>();

                hookScript.enabled = true;
                rotScript.enabled = true;
                fheapScript.enabled = true;
                dismemberScript.enabled = true;
                
                SkillStarters.Add(hookScript.StartHook);
                SkillStarters.Add(rotScript.StartRot);
                // The third slot gets no starter for any hero, although its component is still
                // enabled above.
                SkillStarters.Add(null);
                SkillStarters.Add(dismemberScript.StartUlt);
            
                // The drag-and-drop flags differ per hero: for example, Pudge allows it on slots 0
                // and 3 and Ursa on none.
                SkillsDnDManagers[0].IsDnDEnabled = true;
                SkillsDnDManagers[1].IsDnDEnabled = false;
                SkillsDnDManagers[2].IsDnDEnabled = false;
                SkillsDnDManagers[3].IsDnDEnabled = true;
                break;
            case "Ursa":
                var earthShockScript = pickedChild.GetComponent<EarthShock>();
                var overpowerScript = pickedChild.GetComponent<Overpower>();
                var furyswipesScript = pickedChild.GetComponent<Furyswipes>();
                var enrageScript = pickedChild.GetComponent<Enrage>();

                earthShockScript.enabled = true;
                overpowerScript.enabled = true;
                furyswipesScript.enabled = true;
                enrageScript.enabled = true;
                
                SkillStarters.Add(earthShockScript.StartEarthShock);
                SkillStarters.Add(overpowerScript.StartOverpower);
                SkillStarters.Add(null);
                SkillStarters.Add(enrageScript.StartEnrage);
                
                SkillsDnDManagers[0].IsDnDEnabled = false;
                SkillsDnDManagers[1].IsDnDEnabled = false;
                SkillsDnDManagers[2].IsDnDEnabled = false;
                SkillsDnDManagers[3].IsDnDEnabled = false;
                break;
            case "Lina":
                var dragonSlaveScript = pickedChild.GetComponent<DragonSlave>();
                var lightStrikeArrayScript = pickedChild.GetComponent<LightStrikeArray>();
                var fierySoulScript = pickedChild.GetComponent<FierySoul>();
                var lagunaBladeScript = pickedChild.GetComponent<LagunaBlade>();

                dragonSlaveScript.enabled = true;
                lightStrikeArrayScript.enabled = true;
                fierySoulScript.enabled = true;
                lagunaBladeScript.enabled = true;
                
                SkillStarters.Add(dragonSlaveScript.StartDragonSlave);
                SkillStarters.Add(lightStrikeArrayScript.StartLightStrike);
                SkillStarters.Add(null);
                SkillStarters.Add(lagunaBladeScript.StartUlt);
            
                SkillsDnDManagers[0].IsDnDEnabled = true;
                SkillsDnDManagers[1].IsDnDEnabled = true;
                SkillsDnDManagers[2].IsDnDEnabled = false;
                SkillsDnDManagers[3].IsDnDEnabled = true;
                break;
            case "Void":
                var timeWalkScript = pickedChild.GetComponent<TimeWalk>();
                var timeDilationScript = pickedChild.GetComponent<TimeDilation>();
                var timeLockScript = pickedChild.GetComponent<TimeLock>();
                var chronosphereScript = pickedChild.GetComponent<Chronosphere>();
                
                timeWalkScript.enabled = true;
                timeDilationScript.enabled = true;
                timeLockScript.enabled = true;
                chronosphereScript.enabled = true;
                
                SkillStarters.Add(timeWalkScript.StartTimeWalk);
                SkillStarters.Add(timeDilationScript.StartTimeDilation);
                SkillStarters.Add(null);
                SkillStarters.Add(chronosphereScript.StartChronosphere);
                
                SkillsDnDManagers[0].IsDnDEnabled = true;
                SkillsDnDManagers[1].IsDnDEnabled = false;
                SkillsDnDManagers[2].IsDnDEnabled = false;
                SkillsDnDManagers[3].IsDnDEnabled = false;
                break;
            case "Zeus":
                var arcLightningScript = pickedChild.GetComponent<ArcLightning>();
                var lightningBoltScript = pickedChild.GetComponent<LightningBolt>();
                var staticFieldScript = pickedChild.GetComponent<StaticField>();
                var thundergodsWrathScript = pickedChild.GetComponent<ThundergodsWrath>();
                
                arcLightningScript.enabled = true;
                lightningBoltScript.enabled = true;
                staticFieldScript.enabled = true;
                thundergodsWrathScript.enabled = true;
                
                SkillStarters.Add(arcLightningScript.StartArcLightning);
                SkillStarters.Add(lightningBoltScript.StartLightningBolt);
                SkillStarters.Add(null);
                SkillStarters.Add(thundergodsWrathScript.StartThunder);
                
                SkillsDnDManagers[0].IsDnDEnabled = true;
                SkillsDnDManagers[1].IsDnDEnabled = true;
                SkillsDnDManagers[2].IsDnDEnabled = false;
                SkillsDnDManagers[3].IsDnDEnabled = false;
                break;
        }
        
        // В итоге конфигурируются показатели иконок скиллов способностей из инспектора в зависимости от героя, который
        // был ранее определён
        if (images != null)
        {
            // The sprites are only set when the child has ImagesForNPC.
            Avatar.sprite = images.Avatar;
            SkillsDnD[0].sprite = images.SkillList[0];
            SkillsDnD[1].sprite = images.SkillList[1];
            SkillsDnD[2].sprite = images.SkillList[2];
            SkillsDnD[3].sprite = images.SkillList[3];
        }

        // Получение контроллера игрока. Всё связано с реконнектом
        if (!_playerCharacteristics && PickerScript && Picker.MainPlayer != null)
        {
            // Read only while the reference is still empty, for example after a reconnect rebuilt
            // the player.
            _playerCharacteristics = Picker.MainCharacteristics;
        }
    }
    
    // Апгрейд скилла на определённую кнопку. Ровнение происходит так: 0 - 1я способность, 1 - 2я способность, 2 - 3я
    // способность, 3 - ульта
    public void LevelUpSkill(int skillNumb)
    {
        // Крутим счётчик апов
        LevelsToUp -= 1;
        
        // Прятання кнопки апа с индикатором возможности апнуть скилл
        for (var i = 0; i < 4; i++)
        {
            // All four level-up buttons and the activator are hidden, then StartLevelUp decides
            // again what to show.
            LevelUps[i].gameObject.SetActive(false);
            LevelUpActivator.gameObject.SetActive(false);
        }
        
        Transform skillLevelPicked = null;
        // По нажатию на кнопку определённой способности обращаемся к нужно переменной и увеличиваем её характеристику
        // и меняем цвет определённой иконки
        switch (skillNumb)
        {
            case 0:
                _playerCharacteristics.Model.Skill01Level += 1;
                // Example: Skill01Level going from -1 to 0 looks up the child skillLevel0 and
                // colours it yellow. A missing child is skipped.
                skillLevelPicked = Skills[0].transform.Find("skillLevel" + _playerCharacteristics.Model.Skill01Level);
                break;
            case 1:
                _playerCharacteristics.Model.Skill02Level += 1;
                skillLevelPicked = Skills[1].transform.Find("skillLevel" + _playerCharacteristics.Model.Skill02Level);
                break;
            case 2:
                _playerCharacteristics.Model.Skill03Level += 1;
                skillLevelPicked = Skills[2].transform.Find("skillLevel" + _playerCharacteristics.Model.Skill03Level);
                break;
            case 3:
                _playerCharacteristics.Model.UltimateLevel += 1;
                skillLevelPicked = Skills[3].transform.Find("skillLevel" + _playerCharacteristics.Model.UltimateLevel);
                break;
        }

        if (skillLevelPicked)
        {
            skillLevelPicked.GetComponent<Image>().color = Color.yellow;
        }
        

        // Если можно апать ещё, то вызываем метод апа, а нет - прячем функционал
        if (LevelsToUp != 0)
        {
            // Points remain, so the buttons are recomputed for the new levels. Otherwise the
            // level-up layers are toggled off.
            StartLevelUp();
        }
        else
        {
            ActivateSkillLayers();
        }
    }

    // Проверка активности кнопок скиллов при дисконнекте
    private void FixedUpdate()
    {
        // Выключает кнопки, когда фотон отключён. Если этого не сделать, то в unity появится предупреждение, что кнопка
        // была нажата и при этом медиасервера положила
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected || !PhotonNetwork.inRoom)
        {
            // Only the first disconnected tick hides the buttons, and the flag blocks repeats.
            if (!_isDisconnected)
            {
                foreach (var button in SkillButtons)
                {
                    button.gameObject.SetActive(false);
                }

                _isDisconnected = true;
            }
        }
        // Если Photon заново подключён, то кнопки обратно включаются
        if (_isDisconnected && PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.inRoom)
        {
            // Once connected and in a room again, the buttons reappear and the flag is reset.
            foreach (var button in SkillButtons)
            {
                button.gameObject.SetActive(true);
            }

            _isDisconnected = false;
        }
    }

    private void Update()
    {
        // Проверка активности скиллов
        for (var i = 0; i < 4; i++)
        {
            // Example: after CoolDownForSkill(0, 5), the text shows 5, then 4, 3, 2, 1 once per
            // second, and is hidden when the value reaches 0.
            if (_coolDowns[i] > 0)
            {
                
                // Если уже секунда истекла, то заново эту секунду вычитаем
                if (Time.time >= _coolDownsLastTime[i] + 1f)
                {
                    // One whole second is subtracted per elapsed second, measured from the last
                    // step rather than the original start.
                    _coolDowns[i] -= 1;
                    _coolDownsLastTime[i] = Time.time;

                    // Если время вообще закончилось, то окончательно заканчиваем кулдаун
                    if (_coolDowns[i] <= 0)
                    {
                        _coolDowns[i] = 0f;
                        CoolDowns[i].enabled = false;
                    }
                }
                
                // Если время ещё не вышло, то, чтобы отобразить оставшееся время, приводим к инту
                CoolDowns[i].text = Convert.ToInt32(_coolDowns[i]).ToString();
            }
        }

        // Отображение активности скилла на кнопке
        for (int i = 0; i < SkillsActive.Count; i++)
        {
            // The image is only written when it differs from the flag.
            if (SkillsActive[i] != SkillActives[i].enabled)
            {
                SkillActives[i].enabled = SkillsActive[i];
            }
        }
    }

    public List<float> GetCoolDowns()
    {
        // Returns the live list itself, so changes made by the caller affect the cooldowns here.
        return _coolDowns;
    }

    public bool GetCoolDownForSkill(int skill)
    {
        // Exact equality works because Update clamps expired cooldowns to exactly 0f.
        return _coolDowns[skill] == 0f;
    }

    public void CoolDownForSkill(int skill, float coolDownLength)
    {
        // Restarts the countdown from now and shows the rounded length immediately.
        _coolDowns[skill] = coolDownLength;
        _coolDownsLastTime[skill] = Time.time;
        CoolDowns[skill].text = Convert.ToInt32(coolDownLength).ToString();
        CoolDowns[skill].enabled = true;
    }

    // Старт апа скилла
    public void StartLevelUp()
    {
        // Выключаем все активности кнопок активации способностей
        for (var i = 0; i < 4; i++)
        {
            // All active-skill markers are switched off while levelling up.
            SkillActives[i].enabled = false;
        }

        // An ability can be raised while below level 3 when the hero level is at least (skill
        // level + 1) * 2 + 1. Example: from -1 this needs hero level 1, from 0 level 3, from 1
        // level 5, and from 2 level 7.
        bool isLevelUp = false;
        
        // Если учитывая формулу скилл можно апать, то отображаются кнопки апа определённых способностей
        if (_playerCharacteristics.Model.Skill01Level != 3 && _playerCharacteristics.Model.Level >= (_playerCharacteristics.Model.Skill01Level + 1) * 2 + 1)
        {
            isLevelUp = true;
            LevelUps[0].gameObject.SetActive(true);
        }
        
        if (_playerCharacteristics.Model.Skill02Level != 3 && _playerCharacteristics.Model.Level >= (_playerCharacteristics.Model.Skill02Level + 1) * 2 + 1)
        {
            isLevelUp = true;
            LevelUps[1].gameObject.SetActive(true);
        }
        
        if (_playerCharacteristics.Model.Skill03Level != 3 && _playerCharacteristics.Model.Level >= (_playerCharacteristics.Model.Skill03Level + 1) * 2 + 1)
        {
            isLevelUp = true;
            LevelUps[2].gameObject.SetActive(true);
        }

        // The ultimate rises from -1 at hero level 6, from 0 at 12 and from 1 at 18. At 2 or above
        // it offers nothing.
        if (_playerCharacteristics.Model.UltimateLevel == -1 && _playerCharacteristics.Model.Level >= 6 ||
            _playerCharacteristics.Model.UltimateLevel == 0 && _playerCharacteristics.Model.Level >= 12 ||
            _playerCharacteristics.Model.UltimateLevel == 1 && _playerCharacteristics.Model.Level >= 18)
        {
            isLevelUp = true;
            LevelUps[3].gameObject.SetActive(true);
        }

        // Если хоть какие-то апы были, то кнопка их вызова будет под них адаптирована и активирована
        if (isLevelUp)
        {
            // The remaining point count is appended directly to the localized caption.
            LevelUpActivatorText.text = LocalizationManager.Instance.GetLocalizedValue("level_up") + LevelsToUp;
            LevelUpActivator.gameObject.SetActive(true);
        }
        else
        {
            LevelUpActivator.gameObject.SetActive(false);
        }
    }
    
    // Метод, который выключает все скиллы кроме запущенного
    public void StartSkill(int skillNumb)
    {
        // Проверка на выключение всех скиллов кроме вызываемого
        for (var i = 0; i < SkillsActive.Count; i++)
        {
            // Every other active slot gets its starter called with true first, so each skill can
            // switch itself off or ignore the call.
            if (i != skillNumb && SkillsActive[i])
            {
                SkillStarters[i].Invoke(true);
            }
            
        }
        
        // The requested skill is called last, with false.
        SkillStarters[skillNumb].Invoke(false);
    }
}
