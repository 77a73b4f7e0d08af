/*
 * Receives Photon RPCs for one networked character (a hero, bot or creep) and applies them to its
 * Controller, PlayerCharacteristics and hero settings. Many handlers check
 * PhotonViewObject.isMine: state mirroring such as SyncData, PickHero and ChangeWearing runs only
 * on remote copies, while damage, gold, experience and debuffs are applied only on the owning
 * client. SyncDamage starts a chain: on death it computes an experience value and sends SetExp,
 * SetKill and, when a non-creep attacker kills a hero or bot, SyncIncreasing to the attacker's
 * view. FixedUpdate also reparents bot instances under the creep root and, for heroes, broadcasts
 * the global clock every three seconds once the GameTime text is found.
 */
using Assets.Scripts.General.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PhotonCaster : MonoBehaviour
{
    public GameObject BloodPrefabSmall;
    public GameObject BloodPrefabBig;

    public PhotonView PhotonViewObject;
    public Controller MainController;
    public ExpGenerator ExpGeneratorScript;

    public GeneralPlayerSettings PlayerSettings;
    public PlayerCharacteristics Characteristics;
    Chat _chatScript;

    Text _gameTime;

    float _lastSyncTime;

    void TryToFindGameTime()
    {
        GameObject gameTimeObject = GameObject.Find("GameTime");

        if (gameTimeObject)
        {
            _gameTime = gameTimeObject.GetComponent<Text>();
        }
    }

    void Start()
    {
        GameObject pickHero = GameObject.Find("PickHero");

        // Only the local, non-creep instance registers with the Picker, so UserPhoton points at
        // the local player's own view rather than at a remote copy or a creep.
        if (PhotonViewObject.isMine && pickHero != null && !Characteristics.IsCreep)
        {
            pickHero.GetComponent<Picker>().UserPhoton = PhotonViewObject;
        }

        if (!_chatScript)
        {
            InitChat();
        }
    }

    void InitChat()
    {
        GameObject photonObject = GameObject.Find("Photon");

        if (photonObject && Picker.PickerScript)
        {
            _chatScript = Picker.PickerScript.ChatScript;
            // The first caster to run this fills an empty chat view, and the local non-creep
            // caster overwrites it, so the chat holds the local player's view whenever one exists.
            if (!_chatScript.Photon || (PhotonViewObject.isMine && !Characteristics.IsCreep))
                _chatScript.Photon = PhotonViewObject;
        }
    }

    void FixedUpdate()
    {
        // Bots spawned without a parent are placed under the creep root once; after reparenting,
        // transform.parent is no longer null and this branch stops running.
        if (transform.parent == null && Characteristics.IsBot && Characteristics.gameObject.activeSelf && PhotonViewObject.instantiationData != null)
        {
            GameObject creepZero = GameObject.FindGameObjectWithTag("ZeroPointCreeps");

            // The first instantiation value is read as a bool that picks the side: true puts the
            // bot under BotDire, false under BotSent.
            if ((bool)PhotonViewObject.instantiationData[0])
            {
                transform.parent = creepZero.transform.Find("BotDire");
            }
            else
            {
                transform.parent = creepZero.transform.Find("BotSent");
            }
        }

        if (!Characteristics.IsBot && !Characteristics.IsCreep)
        {
            if (_gameTime)
            {
                // The clock broadcast is throttled: with _lastSyncTime at 10 and Time.time at
                // 13.02, 13.02 > 13 sends SyncTime to the other clients and moves the mark to
                // 13.02.
                if (Time.time > _lastSyncTime + 3f && PhotonNetwork.connected)
                {
                    PhotonViewObject.RPC("SyncTime", PhotonTargets.Others, GlobalTime.CurrentTimeSecs, GlobalTime.CurrentTimeMins, GlobalTime.CurrentTimeHours);

                    _lastSyncTime = Time.time;
                }
            }
            else if (MainController.isActiveAndEnabled)
            {
                // Until the GameTime text exists, the lookup is retried each physics step while
                // the controller is active, and no clock is sent.
                TryToFindGameTime();
            }
        }
    }

    [PunRPC]
    void SyncTime(int secs, int mins, int hrs)
    {
        GlobalTime.SyncTime(secs, mins, hrs);
    }

    [PunRPC]
    void SetPlayerActive(int photonId, PhotonMessageInfo info)
    {
        // The owning client activates its player through Picker.MainPlayer in
        // ActivatePlayerObject, so only remote copies show their first child here.
        if (PhotonViewObject.isMine) return;

        PhotonViewObject.transform.GetChild(0).gameObject.SetActive(true);
    }

    [PunRPC]
    void RemoveBot(int id)
    {
        GameObject creepZero = GameObject.FindGameObjectWithTag("ZeroPointCreeps");

        if (creepZero == null)
        {
            return;
        }

        // Even ids pick the BotDire group and odd ids BotSent; for example, id 4 removes the first
        // bot under BotDire. Only the master client destroys it, through PhotonNetwork.Destroy.
        Transform parent = (id%2 == 0) ? creepZero.transform.Find("BotDire") : creepZero.transform.Find("BotSent");
        
        if (PhotonNetwork.isMasterClient && parent.childCount > 0)
        {
            Transform botTransform = parent.GetChild(0);

            if (botTransform)
                PhotonNetwork.Destroy(botTransform.GetComponent<PhotonView>());
        }
    }

    [PunRPC]
    void SetCreepActive(int photonId, PhotonMessageInfo info)
    {
        PhotonViewObject.transform.GetChild(0).gameObject.SetActive(true);
    }

    [PunRPC]
    void SetStunToEnemy(bool isStunned)
    {
        if (PhotonViewObject.isMine)
        {
            MainController.IsStunned = isStunned;
        }
    }

    [PunRPC]
    void SyncData(string type, bool dataBool, double dataNumber, PhotonMessageInfo info)
    {
        // Remote copies only. Each case also copies the new value into the matching Last* field,
        // so the pair stays equal after a remote update.
        if (PhotonViewObject.isMine)
        {
            return;
        }

        switch (type)
        {
            case "FxStun":
                MainController.IsFxStun = dataBool;
                MainController.LastIsFxStun = MainController.IsFxStun;
                break;
            case "Stunned":
                MainController.IsStunned = dataBool;
                MainController.LastIsStunned = MainController.IsStunned;
                break;
            case "Skill":
                // Numbers travel as a double and are converted with Convert.ToInt32, which rounds
                // half to even; for example, 2.5 becomes 2.
                MainController.Skill = System.Convert.ToInt32(dataNumber);
                MainController.LastSkill = MainController.Skill;
                break;
            case "Move":
                MainController.IsMoving = dataBool;
                MainController.LastIsMoving = MainController.IsMoving;
                break;
            case "Attack":
                MainController.IsAttack = dataBool;
                MainController.LastIsAttack = MainController.IsAttack;
                break;
            case "Stun":
                MainController.IsStun = dataBool;
                MainController.LastIsStun = MainController.IsStun;
                break;
            case "Index":
                MainController.AttackIndex = System.Convert.ToInt32(dataNumber);
                MainController.LastAttackIndex = MainController.AttackIndex;
                break;
            case "Die":
                MainController.IsDie = dataBool;
                MainController.LastIsDie = MainController.IsDie;
                break;
            case "Team":
                // Team is carried in the number, not the bool: 0 marks the character as Sentinel
                // and any other value clears it. ActivatePlayerObject sends Picker.TeamIndex here
                // as a buffered call.
                Characteristics.IsSentinel = (dataNumber == 0);
                break;
        }
    }

    [PunRPC]
    void UseItemEffect(string effect, bool isActivate)
    {
        GameObject sfx = null;

        // An unknown effect name leaves sfx null, so nothing is toggled.
        switch (effect)
        {
            case "HealingSalve":
                sfx = MainController.SFXSet[0];
                break;
            case "Clarity":
                sfx = MainController.SFXSet[1];
                break;
        }

        if (sfx != null)
        {
            sfx.SetActive(isActivate);
        }
    }

    [PunRPC]
    void SyncDamage(int photonId, double damage, int ownerId, PhotonMessageInfo info)
    {
        // Damage is resolved only on the client that owns the victim; the method returns early
        // elsewhere or when no GeneralNPCScript child is found.
        if (!PhotonViewObject.isMine)
        {
            return;
        }

        GeneralNPCScript npcScript = GetComponentInChildren<GeneralNPCScript>();

        if (npcScript == null)
        {
            return;
        }

        // ownerId is the attacker's view id. The attacker is recorded as the last enemy hit before
        // the damage applies; when its view has no PlayerCharacteristics child, attacker is null
        // and the melee flag passed on is false.
        PhotonView attackerView = PhotonView.Find(ownerId);
        PlayerCharacteristics attacker = attackerView.gameObject.GetComponentInChildren<PlayerCharacteristics>();
        MainController.LastEnemyHitCharacteristics = attacker;

        bool isDied = npcScript.SetDamage(damage, (attacker != null) && attacker.IsMelee, attacker);

        if (!isDied)
        {
            return;
        }

        int expVal;

        // Plain creeps give a fixed 57. Heroes and bots scale with level: level 3 gives
        // 20*(3+4)=140, level 5 gives 180, and level 6 gives (6-4)*100+80=280.
        if (Characteristics.IsCreep && !Characteristics.IsBot)
        {
            expVal = 57;
        }
        else
        {
            if (Characteristics.Model.Level < 6)
            {
                expVal = (20 * (Characteristics.Model.Level + 4));
            }
            else
            {
                expVal = (Characteristics.Model.Level - 4) * 100 + 80;
            }
        }

        // Every hero is granted experience on each death, whether or not an attacker was found.
        ExpGeneratorScript.GiveEveryHeroExp(expVal);

        if (attacker != null)
        {
            ExpGeneratorScript.Killer = attacker.gameObject;

            // A living attacker gets SetExp, and SetKill is sent whether or not it is alive;
            // SetExp then multiplies the value by 1.5 on the attacker's owning client.
            if (!attacker.GetComponent<Controller>().IsDie)
            {
                attackerView.RPC("SetExp", PhotonTargets.All, expVal);
            }

            attackerView.RPC("SetKill", PhotonTargets.All, PhotonViewObject.viewID);

            if (!Characteristics.IsCreep)
            {
                // A killed non-creep, bots included, loses 50 plus a fortieth of
                // Shop.CalculateNetWorth(); for example, a net worth of 4000 costs 50 + 100 = 150
                // gold.
                Characteristics.Model.Gold -= (50 + (Shop.CalculateNetWorth() / 40));
            }
        }

        // The kill counter is raised only when a non-creep attacker kills a hero or bot.
        // SyncIncreasing reaches all clients, but only the attacker's owner applies it.
        if (attacker == null || attacker.IsCreep || (Characteristics.IsCreep && !Characteristics.IsBot))
        {
            return;
        }

        attackerView.RPC("SyncIncreasing", PhotonTargets.All, "kill", ownerId);
    }

    [PunRPC]
    void SetKill(int viewId, PhotonMessageInfo info)
    {
        if (!PhotonViewObject.isMine)
        {
            return;
        }

        // Only the owning client of a non-creep killer gains gold.
        if (Characteristics.IsCreep)
        {
            return;
        }

        PhotonView victimView = PhotonView.Find(viewId);
        PlayerCharacteristics victim = victimView.gameObject.GetComponentInChildren<PlayerCharacteristics>();

        if (victim == null)
        {
            return;
        }

        int goldGain;

        // Random.Range with ints excludes the upper bound, so a plain creep kill gives 35 to 45
        // gold. A hero or bot gives 110 plus 8 per victim level; for example, level 5 yields 150.
        if (victim.IsCreep && !victim.IsBot)
        {
            goldGain = Random.Range(35, 46);
        }
        else
        {
            goldGain = (110 + (victim.Model.Level * 8));
        }

        Characteristics.Model.Gold += goldGain;

        // The floating "+gold" label is spawned only for non-bot killers, four units above the
        // victim.
        if (!Characteristics.IsBot)
        {
            GameObject goldDrop = MainController.GoldDropPrefab;
            GameObject goldDropIns = Instantiate(goldDrop, victim.transform.position + (Vector3.up * 4), goldDrop.transform.rotation);
            goldDropIns.GetComponentInChildren<TextMesh>().text = "+" + goldGain;
            goldDropIns.SetActive(true);
        }
    }

    [PunRPC]
    void SyncIncreasing(string type, int ownerId, PhotonMessageInfo info)
    {
        // The RPC is sent to all clients, but only the owning client updates its counters.
        if (PhotonViewObject.isMine)
        {
            Characteristics.IncreaseValue(type);
        }
    }

    [PunRPC]
    void PickHero(string pickHeroName, PhotonMessageInfo info)
    {
        // Remote copies apply the picked hero; the owner's own instance ignores the call.
        if (PhotonViewObject.isMine)
        {
            return;
        }

        PlayerSettings.SetHero(pickHeroName);
    }

    [PunRPC]
    void SyncPosition(Vector3 newPosition)
    {
        // Applied on every client, the owner included, because there is no isMine check.
        MainController.transform.position = newPosition;
    }

    [PunRPC]
    void ChangeWearing(string wearingName, bool isActive)
    {
        // Only remote copies toggle the hero's skill weapons and special elements; names outside
        // the six cases are ignored.
        if (!PhotonViewObject.isMine)
        {
            switch (wearingName)
            {
                case "Skill01":
                    PlayerSettings.PickedHero.GetComponent<MainElements>().ActiveSkillWeapon01.SetActive(isActive);
                    break;
                case "Skill02":
                    PlayerSettings.PickedHero.GetComponent<MainElements>().ActiveSkillWeapon02.SetActive(isActive);
                    break;
                case "Skill03":
                    PlayerSettings.PickedHero.GetComponent<MainElements>().ActiveSkillWeapon03.SetActive(isActive);
                    break;
                case "SpecialForSkill":
                    PlayerSettings.PickedHero.GetComponent<MainElements>().SpecialElementForSkill.SetActive(isActive);
                    break;
                case "SpecialForSkill2":
                    PlayerSettings.PickedHero.GetComponent<MainElements>().SpecialElementForSkill2.SetActive(isActive);
                    break;
                case "SpecialForSkill3":
                    PlayerSettings.PickedHero.GetComponent<MainElements>().SpecialElementForSkill3.SetActive(isActive);
                    break;
            }
        }
    }

    [PunRPC]
    void SyncSkillSpecialParent(int skillSpecialId, string specialCode)
    {
        if (!PhotonViewObject.isMine)
        {
            PhotonView specialPView = PhotonView.Find(skillSpecialId);

            if (specialPView != null && specialPView.gameObject)
            {
                // The special object is parented under this character's first child. For the
                // "hook" code, that object's own first child also becomes the HookMover's hook
                // object on the hero's SpecialElementForSkill.
                specialPView.transform.SetParent(transform.GetChild(0).transform); // Player initial

                if (specialCode == "hook")
                {
                    PlayerSettings.PickedHero.GetComponent<MainElements>().SpecialElementForSkill.GetComponent<HookMover>().HookObject =
                        specialPView.transform.GetChild(0).gameObject;
                }
            }
        }
    }

    [PunRPC]
    void SetCatchedObject(int lookingId)
    {
        PhotonView lookedPv = PhotonView.Find(lookingId);

        if (lookedPv != null) {
            // The found view's first child is handed to this object's HookEnemyFinder as the
            // caught object.
            Transform lookedPvPlayer = lookedPv.transform.GetChild(0); // Player initial

            if (lookedPvPlayer != null)
            {
                GetComponentInChildren<HookEnemyFinder>().SetCatchedObject(lookedPvPlayer.gameObject);
            }
        }
    }

    [PunRPC]
    void SetDebuff(string debuff, double value, int ownerId)
    {
        if (!PhotonViewObject.isMine)
        {
            return;
        }

        if (!MainController.IsDie)
        {
            // Each debuff is stored as ((ownerId, name), (value, false)). Dead characters take no
            // new debuffs, and the same owner and name can be added more than once.
            MainController.ListOfDebuffs.Add(new KeyValuePair<KeyValuePair<int, string>, KeyValuePair<double, bool>>(
                new KeyValuePair<int, string>(ownerId, debuff), new KeyValuePair<double, bool>(value, false)
            ));
        }
    }

    [PunRPC]
    void RemoveDebuff(string debuff, int ownerId)
    {
        if (!PhotonViewObject.isMine)
        {
            return;
        }

        // Only the first entry matching both owner id and debuff name is removed; the loop breaks
        // after that match, so a duplicate pair needs another call.
        for (int i = 0; i < MainController.ListOfDebuffs.Count; i++)
        {
            KeyValuePair<KeyValuePair<int, string>, KeyValuePair<double, bool>> debuffEntry = MainController.ListOfDebuffs[i];

            if (debuffEntry.Key.Key != ownerId || debuffEntry.Key.Value != debuff)
            {
                continue;
            }

            MainController.RemoveDebuff(i);

            break;
        }
    }

    [PunRPC]
    void SendChatMessage(string nickName, string message)
    {
        // The chat may not have been found in Start, so it is looked up again here; the message is
        // dropped if the chat is still missing.
        if (!_chatScript)
        {
            InitChat();
        }

        if (_chatScript)
            _chatScript.GetMessageFromChat(nickName, message);
    }

    [PunRPC]
    void SetBlood(bool isBig)
    {
        // Blood spawns two units along this object's up axis from the controller's position, using
        // the controller's rotation.
        Vector3 vectorBlood = MainController.gameObject.transform.position + (transform.up * 2);

        Instantiate(isBig ? BloodPrefabBig : BloodPrefabSmall, vectorBlood, MainController.gameObject.transform.rotation);
    }

    [PunRPC]
    void SetParent(int viewId)
    {
        PhotonView view = PhotonView.Find(viewId);

        if (view != null)
        {
            // The found view becomes a child of the controller; unknown ids are ignored.
            view.transform.SetParent(MainController.transform);
        }
    }

    [PunRPC]
    void SetExp(int exp)
    {
        if (PhotonViewObject.isMine)
        {
            // The owner adds 1.5 times the sent value; for example, SetExp(140) adds 210.
            Characteristics.Model.Exp += exp * 1.5;
        }
    }

    [PunRPC]
    void TurnOnMyTransformView()
    {
        // Enables the controller's transform sync component on every client that receives the
        // call.
        MainController.PhotonTransformObject.enabled = true;
    }
}
