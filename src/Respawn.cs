
/*
 * Runs one spawn point, set up as a player, bot or creep spawner. On the master client it fills
 * object pools once through PhotonNetwork. It places bots at second 3 and after their respawn
 * delay. It sends three melee creeps and one ranged creep at second 0 and every 30 seconds of
 * GlobalTime. A player spawner counts down a level-based respawn time, shows it, then respawns the
 * kept player object. GetFromPool refills empty pools, and the Set*Position methods move objects
 * onto the NavMesh near this spawner and activate them over RPC.
 */
using UnityEngine;
using System;
using UnityEngine.AI;
using Assets.Scripts.General.Helpers;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

/// <summary>
/// Спавн основных объектов, подготовка пулла крипов.
/// </summary>
public class ReSpawn : MonoBehaviour
{

	public int LineNumber;
	
	/// <summary>
	/// The player's network object is created once and kept in this static across respawns.
	/// </summary>
	public static GameObject KeptPhotonPlayer;

	/// <summary>
	/// Table where will be show time for respawning.
	/// </summary>
	public UnityEngine.UI.Text RespawnTimeText;

	/// <summary>
	/// Maps a bot root object to a Time.time value; FixedUpdate respawns the entry once Time.time
	/// is 8 seconds past it.
	/// </summary>
	public Dictionary<GameObject, float> BotsToRespawn;

	public AudioSource AudioSourceScript;

	public AudioClip StartMatch;

	/// <summary>
	/// Second when the respawn countdown started, -1 if no respawn is pending.
	/// </summary>
	public float TimeToRespawn;

	/// <summary>
	/// True if its worker is a bot class.
	/// </summary>
	public bool IsBotSpawn;

	/// <summary>
	/// True if its worker is a player.
	/// </summary>
	public bool IsPlayerSpawn;

	/// <summary>
	/// True if its worker is a creeps.
	/// </summary>
	public bool IsCreepSpawn;

	/// <summary>
	/// Is class respawning creeps for Dire team.
	/// </summary>
	public bool IsDire;

	/// <summary>
	/// Avoid recopy creeps on one second than enough's to once.
	/// </summary>
	private int _lastCopiedSec;

	/// <summary>
	/// Пул для создания ботов.
	/// </summary>
	private Queue<GameObject> _botsPool;

	/// <summary>
	/// Пул для создания крипов.
	/// </summary>
	private Queue<GameObject> _creepsPool;
	
	/// <summary>
	/// Пул для создания крипов дальнего боя.
	/// </summary>
	private Queue<GameObject> _creepsRangePool;

	/// <summary>
	/// Первый сет крипов.
	/// </summary>
	private bool _firstSetCreeps;


	/// <summary>
	/// Last GlobalTime second at which the respawn text was updated; 0 means not yet.
	/// </summary>
	private int _lastKeepedSecs;

	/// <summary>
	/// Сколько секунд уже отсчитано в надписи респавна.
	/// </summary>
	private int _lastSettedSec;

	/// <summary>
	/// Для помощи при респавне ботов.
	/// </summary>
	private GameObject _createdBot;
	
	// Use this for initialization
	private void Start()
	{
		if (IsPlayerSpawn)
		{
			// -1 means no respawn is pending; only player spawners are reset here.
			TimeToRespawn = -1;
		}

		_lastCopiedSec = -1;
		_creepsPool = new Queue<GameObject>();
		_creepsRangePool = new Queue<GameObject>();
		_botsPool = new Queue<GameObject>();
		BotsToRespawn = new Dictionary<GameObject, float>();
	}

	/// <summary>
	/// Заполнение пула.
	/// </summary>
	public void FillPool(int count = 2, bool isBots = false, bool isCreepRange = false)
	{
		// Each iteration creates one networked object and queues it in the pool matching the
		// flags.
		for (var i = 0; i < count; i++)
		{
			if (isBots)
			{
				var firstBotName = string.Empty;
				var laterBotName = string.Empty;
				
				var rand = Random.Range(0, 3);
				switch (rand)
				{
					case 0:
						firstBotName = "LinaBot";
						break;
					case 1:
						firstBotName = "PlayerBot";		
						break;
					case 2:
						firstBotName = "ZeusBot";						
						break;
				}
				
				rand = Random.Range(0, 3);
				switch (rand)
				{
					case 0:
						laterBotName = "LinaBot";
						break;
					case 1:
						laterBotName = "PlayerBot";		
						break;
					case 2:
						laterBotName = "ZeusBot";						
						break;
				}

				// The first bot uses one random prefab and all later ones share a second random
				// pick. IsDire is passed as instantiation data.
				var photonObject = PhotonNetwork.Instantiate(i == 0 ? firstBotName : laterBotName,
					transform.position, Quaternion.identity, 0, new object[] { IsDire });

				AddToPool(photonObject, true);
			}
			else if (isCreepRange)
			{
				// Prefab name by side and lane: LineNumber 1 and 2 pick the Top and Bottom
				// variants, and any other value picks the plain one.
				var photonObject = PhotonNetwork.Instantiate((IsDire
						? (LineNumber == 1
							? "CreepDireRangeTop"
							: LineNumber == 2
							? "CreepDireRangeBottom"
							: "CreepDireRange")
						: (LineNumber == 1
							? "CreepSentRangeTop"
							: LineNumber == 2
							? "CreepSentRangeBottom"
							: "CreepSentRange")),
					transform.position, Quaternion.identity, 0);
				
				AddToPool(photonObject, false, true);
			}
			else
			{
				var photonObject = PhotonNetwork.Instantiate((IsDire
						? (LineNumber == 1
							? "CreepDireTop"
							: LineNumber == 2
							? "CreepDireBottom"
							: "CreepDire")
						: (LineNumber == 1
							? "CreepSentTop"
							: LineNumber == 2
							? "CreepSentBottom"
							: "CreepSent")),
					transform.position, Quaternion.identity, 0);

				AddToPool(photonObject);
			}
		}
	}

	/// <summary>
	/// Добавление объекта в пул.
	/// </summary>
	/// <param name="creep">Передача фотон объекта.</param>
	/// <param name="isBot"></param>
	public void AddToPool(GameObject creep, bool isBot = false, bool isCreepRange = false)
	{
		if (isBot)
		{
			_botsPool.Enqueue(creep);
		}
		else if (isCreepRange)
		{
			_creepsRangePool.Enqueue(creep);
		}
		else
		{
			_creepsPool.Enqueue(creep);
		}
	}

	/// <summary>
	/// Взятие крипа из пула.
	/// </summary>
	public GameObject GetFromPool(bool isBot = false, bool isCreepRange = false)
	{
		// Если в пуле не осталось объектов, то нужно создать новые.
		if ((isBot && _botsPool.All(x => x == null)) || 
		    (!isBot && isCreepRange && _creepsRangePool.All(x => x == null)) ||
		    (!isBot && !isCreepRange && _creepsPool.All(x => x == null)))
		{
			// All is true for an empty queue as well, so an empty pool also gets two new objects.
			FillPool(2, isBot, isCreepRange);
		}

		// Destroyed entries at the head of the queue are dropped; after the refill above a live
		// object is always left to come out.
		var pool = isBot ? _botsPool : isCreepRange ? _creepsRangePool : _creepsPool;
		while (pool.Peek() == null)
		{
			pool.Dequeue();
		}
		return pool.Dequeue();
	}


	/// <summary>
	/// Показ игрока и перемещение в точку респавна игрока.
	/// </summary>
	/// <param name="playerDefault">Игрок для респавна.</param>
	public void SetPositionForPlayer(GameObject playerDefault)
	{
		if (playerDefault.transform.parent == null)
		{
			// The object goes under the ZeroPointPlayers root. If it already has a parent, that
			// parent is moved instead, which keeps the hierarchy.
			playerDefault.transform.parent = GameObject.FindGameObjectWithTag("ZeroPointPlayers").transform;
		}
		else
		{
			playerDefault.transform.parent.SetParent(GameObject.FindGameObjectWithTag("ZeroPointPlayers")
				.transform);
		}

		playerDefault.transform.localPosition = Vector3.zero;

		NavMeshHit closestHit;

		// Searches for NavMesh within 10 units of the spawner, area mask 1; if none is found,
		// nothing below runs.
		if (NavMesh.SamplePosition(transform.position, out closestHit, 10f, 1))
		{
			// Ссылка на реального игрока.
			var readyPlayer = playerDefault.transform.GetChild(0);
			readyPlayer.transform.position = closestHit.position;
			readyPlayer.GetComponent<NavMeshAgent>().enabled = true;

			// Если за игрока, то присоединить глобальную ссылку к нему.
			var viewToPlayer = playerDefault.GetComponent<PhotonView>();

			if (viewToPlayer.isMine)
			{
				// Only the owning client points the global Picker references at this player and
				// publishes its view ID.
				Picker.MainPlayer = readyPlayer.gameObject;
				Picker.MainCharacteristics = readyPlayer.GetComponent<PlayerCharacteristics>();
				Picker.MainController = readyPlayer.GetComponent<Controller>();

				PhotonHelper.UpdateCustomProperty(PhotonNetwork.player, "MainPlayerViewId", viewToPlayer.viewID);
			}
			// Дефайн Team для игрока.
			readyPlayer.gameObject.GetComponent<PlayerCharacteristics>().IsSentinel = Picker.TeamIndex == 0;
			
			viewToPlayer.RPC("SyncData", PhotonTargets.AllBuffered, "Team", false, (double) Picker.TeamIndex);

			readyPlayer.gameObject.SetActive(true);

			viewToPlayer.RPC("SetPlayerActive", PhotonTargets.AllBuffered, viewToPlayer.viewID);
		}
	}

	/// <summary>
	/// Спавн дефолтного игрока.
	/// </summary>
	public GameObject SpawnDefaultPlayer(bool setPosition = true)
	{
		// Unity's bool conversion is false for null or destroyed objects, so a new player is
		// created only then.
		if (KeptPhotonPlayer == false)
		{
			KeptPhotonPlayer = PhotonNetwork.Instantiate("DefaultPlayer", Vector3.zero, Quaternion.identity, 0);
		}

		// Установка на респавн.
		if (setPosition)
		{
			SetPositionForPlayer(KeptPhotonPlayer);
		}

		// Clears the pending respawn so the countdown stops.
		TimeToRespawn = -1;
		return KeptPhotonPlayer;
	}

	private void SetBotPosition(GameObject botDefault)
	{
		if (botDefault == null) return;
		
		botDefault.transform.localPosition = Vector3.zero;

		NavMeshHit closestHit;

		if (NavMesh.SamplePosition(transform.position, out closestHit, 10f, 1))
		{
			// Ссылка на реального бота.
			var botReadyToShow = botDefault.transform.Find("Bot");
			botReadyToShow.transform.position = closestHit.position;
			botReadyToShow.GetComponent<NavMeshAgent>().enabled = true;
			botReadyToShow.gameObject.SetActive(true);

			var botView = botDefault.GetComponent<PhotonView>();
			var characteristics = botReadyToShow.GetComponent<PlayerCharacteristics>();
			characteristics.IsSentinel = !IsDire;
			characteristics.Model.HealthCurrent = characteristics.Model.HealthMax;
			characteristics.Model.ManaCurrent = characteristics.Model.ManaMax;

			botView.RPC("SyncData", PhotonTargets.AllBuffered, "Team", false, (double) (IsDire ? 1 : 0));

			botView.RPC("SetCreepActive", PhotonTargets.AllBuffered, botView.viewID);
		}
	}

	private void FixedUpdate()
	{
		// Initial pools are built once, on the master client only: six melee and two ranged
		// creeps, or two bots.
		if ((!_firstSetCreeps && PhotonNetwork.inRoom && PhotonNetwork.isMasterClient))
		{
			if (IsCreepSpawn)
			{
				FillPool(6);
				FillPool(2, false, true);
			}
			else if (IsBotSpawn)
			{
				FillPool(2, true);
			}

			_firstSetCreeps = true;
		}


		if (IsPlayerSpawn && TimeToRespawn > -1)
		{
			var timeToRespawn = 0;

			// Level from the player's custom properties, or 1 if absent.
			var level = PhotonHelper.GetCustomPropertyOrDefault(PhotonNetwork.player, "Level", 1, Picker.MainController.PhotonViewObject.viewID);

			// Respawn delay in seconds: level 3 gives 12, level 8 gives 30, level 14 gives 50,
			// level 20 gives 74 and level 25 gives 100. A level above 25 leaves 0.
			if (level < 6)
			{
				timeToRespawn = 6 + (level * 2);
			}

			else if (level >= 6 && level < 12)
			{
				timeToRespawn = 16 + ((level - 1) * 2);
			}

			else if (level >= 12 && level < 18)
			{
				timeToRespawn = 26 + ((level - 2) * 2);
			}

			else if (level >= 18 && level < 25)
			{
				timeToRespawn = 6 + ((level - 3) * 4);
			}

			else if (level == 25)
			{
				timeToRespawn = 100;
			}

			if (RespawnTimeText != null)
			{
				// Updates at most once per GlobalTime second. Each update increments
				// _lastSettedSec, so the text counts down from the delay.
				if (_lastKeepedSecs == 0 || GlobalTime.GetTimeInSecs() >= _lastKeepedSecs + 1)
				{
					RespawnTimeText.text = LocalizationManager.Instance.GetLocalizedValue("respawn_msg") +
					                       (timeToRespawn - _lastSettedSec);

					if (!RespawnTimeText.gameObject.activeSelf)
					{
						RespawnTimeText.gameObject.SetActive(true);
					}

					_lastKeepedSecs = GlobalTime.GetTimeInSecs();
					_lastSettedSec++;
				}
			}

			// Respawns once GlobalTime passes the recorded start plus the delay, then refills mana
			// and health and resets the counter.
			if (GlobalTime.GetTimeInSecs() > TimeToRespawn + timeToRespawn)
			{
				SpawnDefaultPlayer();

				Picker.MainCharacteristics.Model.ManaCurrent = Picker.MainCharacteristics.Model.ManaMax;
				Picker.MainCharacteristics.Model.HealthCurrent = Picker.MainCharacteristics.Model.HealthMax;

				if (RespawnTimeText != null)
				{
					RespawnTimeText.gameObject.SetActive(false);
				}

				_lastSettedSec = 0;
			}
		}

		// Bot respawns and creep spawning run only on the master client.
		if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
		{
			if (BotsToRespawn.Count > 0)
			{
				// Snapshots of keys and values are taken so entries can be removed from the
				// dictionary inside the loop.
				var times = BotsToRespawn.Values.ToList();
				var bots = BotsToRespawn.Keys.ToList();

				for (var i = 0; i < BotsToRespawn.Count; i++)
				{
					if (Time.time >= times[i] + 8)
					{
						SetBotPosition(bots[i]);
						BotsToRespawn.Remove(bots[i]);
					}
				}
			}

			// Runs at GlobalTime second 3; _createdBot stops later FixedUpdate steps in that
			// second from creating more.
			if (IsBotSpawn && GlobalTime.GetTimeInSecs() == 3 && !_createdBot)
			{
				var needToCreateBots = 0;

				if (!PhotonNetwork.offlineMode)
				{
					// Half the room per side, less one for each player on this side. Even TeamIDs
					// count against Dire and odd ones against Sentinel. MaxPlayers 10 with two
					// players on this side gives 3 bots.
					needToCreateBots = PhotonNetwork.room.MaxPlayers / 2; 
				}
				else
				{
					needToCreateBots = 2;
				}

				foreach (var player in PhotonNetwork.playerList)
				{
					if ((int)player.CustomProperties["TeamID"] % 2 == 0)
					{
						if (IsDire)
						{
							needToCreateBots--;
						}
					}
					else
					{
						if (!IsDire)
						{
							needToCreateBots--;
						}
					}
				}

				for (var i = 0; i < needToCreateBots; i++)
				{
					var bot = GetFromPool(true);
					_createdBot = bot;
					SetBotPosition(bot);
				}
			}

			if (IsCreepSpawn)
			{
				// Fires at second 0 and at each multiple of 30, only once per second thanks to
				// _lastCopiedSec, and only after the game has started.
				if (GlobalTime.GetTimeInSecs() == 0 || GlobalTime.GetTimeInSecs() % 30 == 0)
				{
					if (GlobalTime.IsGameStarted && _lastCopiedSec != GlobalTime.GetTimeInSecs())
					{
						_lastCopiedSec = GlobalTime.GetTimeInSecs();
						StartCoroutine(SpawnCreeps());
					}
				}
			}
		}
	}

	private IEnumerator<WaitForSeconds> SpawnCreeps()
	{
		for (var copiesIter = 0; copiesIter < 4; copiesIter++)
		{
			// Iterations 0 to 2 spawn melee creeps; the fourth is ranged and waits one second
			// first.
			var isCreepRange = copiesIter >= 3;

			if (isCreepRange)
			{
				yield return new WaitForSeconds(1);
			}

			var creepDefault = GetFromPool(false, isCreepRange);


			if (creepDefault.transform.parent == null)
			{
				// Same reparenting as for players, under ZeroPointCreeps.
				creepDefault.transform.parent = GameObject.FindGameObjectWithTag("ZeroPointCreeps").transform;
			}
			else
			{
				creepDefault.transform.parent.SetParent(GameObject.FindGameObjectWithTag("ZeroPointCreeps").transform);
			}

			creepDefault.transform.localPosition = Vector3.zero;

			NavMeshHit closestHit;

			// Creeps look for NavMesh within 5 units of the spawner.
			if (NavMesh.SamplePosition(transform.position, out closestHit, 5f, 1))
			{
				// Ссылка на реального крипа.
				var creepToShow = creepDefault.transform.Find("Creep");
				creepToShow.transform.position = closestHit.position;
				creepToShow.GetComponent<NavMeshAgent>().enabled = true;
				creepToShow.gameObject.SetActive(true);

				var creepView = creepDefault.GetComponent<PhotonView>();
				creepView.RPC("SetCreepActive", PhotonTargets.AllBuffered, creepView.viewID);
				
				var characteristics = creepToShow.GetComponent<PlayerCharacteristics>();
				// Health is refilled because the creep may come back from the pool.
				characteristics.Model.HealthCurrent = characteristics.Model.HealthMax;
			}
		}
	}
}
