/*
 * Coordinates players on the server, with one instance reachable through the static Instance.
 * Joining players pass through AddPlayer, which may first reserve a tutorial slot, and then
 * CreatePlayer. CreatePlayer builds a PlayerManager in the static m_Players list and restores
 * experience and death counts kept per connection. KillPlayer stores those values and swaps the
 * player for a ghost, and a back-to-menu message discards them. Every sampleTime seconds Update
 * sorts players by score, refreshes their rank displays and sends up to five top rows to clients,
 * where the RPC replaces topPlayerDataList.
 */
using Assets.Scripts.Vallelio;
using Assets.Scripts.PlayerRelated;
using Assets.Scripts.PlayerRelated.Equipment;
using Assets.Scripts.PlayerRelated.Points;
using Assets.Scripts.Proximity;
using Assets.Scripts.SessionPoints;
using Assets.Scripts.Stats;
using Assets.Scripts.Stats.Data;
using Assets.Scripts.Tutorial;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Assets.Scripts.Purchasing;

namespace Assets.Scripts {
public class GameManager : NetworkBehaviour
{
	/// <summary>
	/// One leaderboard row copied from a player's rank display and sent to clients in the
	/// top-player RPC.
	/// </summary>
	public struct topPlayerData 
	{
		public string playerName;
		public string weaponName;
		public int numKills;
		public float percentDone;
		public Color playerColour;
	}

	/// <summary>
	/// Shared by all code through the static field. Update keeps it in descending score order, so
	/// index 0 is the leader and a player's rank is its index plus one.
	/// </summary>
	public static List<PlayerManager> m_Players = new List<PlayerManager>();
	/// <summary>
	/// Per connection, maps each equipment category to an item id. AddConnectionEquipment rewrites
	/// it and ApplyEquipmentToConnection reads it.
	/// </summary>
	private Dictionary<NetworkConnection, Dictionary<ProductCategory, string>> connEquipMap;

    [SerializeField]
    private StatMasterList statList;

    [SerializeField]
    private GameObject tutPrefab;

    [SerializeField]
    private Vector3 tutPosition;

    [SerializeField]
    private Vector3 tutOffset;

    /// <summary>
    /// Index of the next tutorial slot. For example, with tutPosition (0,0,0), tutOffset (100,0,0)
    /// and index 3, the slot is at (300,0,0).
    /// </summary>
    [SerializeField]
    private int tutNextPosition;

    /// <summary>
    /// Precomputed tutorial positions. Each one is dequeued once by SpawnTutorial and never reused.
    /// </summary>
    private Queue<Vector3> tutPositions;



	static List<GameManager.topPlayerData> topPlayerDataList = new List<GameManager.topPlayerData>();
	/// <summary>
	/// Six labels. Update uses Length - 1, so the top-player list holds at most five rows and
	/// "Self" is not counted.
	/// </summary>
	string[] names = {"First","Second","Third","Fourth","Fifth", "Self"};

    [SerializeField]
    private float xpRestoreOnRespawn, xpRewardAdMultiplier;

	public static event Action<GameObject> OnNewLocalPlayer = delegate { };
    
    [SerializeField]
    private GameObject playerGhost;

    public event Action<NetworkConnection> OnGhostSpawned = delegate { };

	public static event Action<NetworkConnection> OnKillPlayer;


    /// <summary>
    /// Keyed by connection, these hold experience and death counts written by KillPlayer. They are
    /// read when that connection creates a player again and dropped by OnBackToMenu.
    /// </summary>
    Dictionary<NetworkConnection, int> previousScores;
    Dictionary<NetworkConnection, int> previousDeaths;

	// Maintain a static reference to the instance
	public static GameManager Instance { get; private set; }

	//Local client only, ends up null after player disconnects.
	public static GameObject LocalPlayer { get; private set; }


	/// <summary>
	/// Static frame-time accumulator for the ranking refresh. RemovePlayer sets it to sampleTime so
	/// the next Update refreshes at once.
	/// </summary>
	private static float time = 0.0f;
	private static float sampleTime = 2.0f;

	public int GetConnectionCount()
    {
        // Counts only connections that are non-null, connected and ready.
        return NetworkServer.connections.Count(c => c != null && c.isConnected && c.isReady);
	}
    
	public GameObject TutPrefab {
		get { return tutPrefab; }
	}

	public StatMasterList StatList {
		get { return statList; }
	}

    public float XpRestoreOnRespawn
    {
        get { return xpRestoreOnRespawn; }
    }
    
    public float XpRewardAdMultiplier 
    {
        get { return xpRewardAdMultiplier; }
    }

	public string[] GetTextChildren(){
		return this.names;
	}

	void Awake()
    {

		Instance = this;
		connEquipMap = new Dictionary<NetworkConnection, Dictionary<ProductCategory, string>> ();
        previousScores = new Dictionary<NetworkConnection, int>();
        previousDeaths = new Dictionary<NetworkConnection, int>();

        tutPositions = new Queue<Vector3>();

        //Calculate the first few tutorial positions
        for (int i = 0; i < 10; i++)
        {
            // Ten slots are queued up front.
            AddTutorialPosition();
        }
	}

    private void AddTutorialPosition()
    {
        //Make some tutorial spawn positions
        Vector3 pos = tutPosition + (tutOffset * tutNextPosition);
        tutNextPosition++;
        
        tutPositions.Enqueue(pos);
    }

	public static GameManager GetInstance()
    {
		return Instance;
	}

	public void AddConnectionEquipment(NetworkConnection conn, Dictionary<ProductCategory, string> equips)
    {

		// An existing entry is replaced with an empty map, so categories missing from the new
		// equips are dropped rather than kept.
		if (connEquipMap.ContainsKey (conn)) {
			connEquipMap [conn] = new Dictionary<ProductCategory, string> ();
		} else {
			Dictionary<ProductCategory, string> eqs = new Dictionary<ProductCategory, string> ();
			connEquipMap.Add (conn, eqs);
		}
		foreach (var equipPair in equips) {
			var prodCat = equipPair.Key;
			var itemId = equipPair.Value;
			// update the dictionary
			if (connEquipMap[conn].ContainsKey(prodCat)) {
				connEquipMap[conn][prodCat] = itemId;
			} else {
				connEquipMap[conn].Add(prodCat, itemId);
			}
		}

		// Pushes the new equipment to the player straight away if the player already exists.
		ApplyEquipmentToConnection (conn);

	}

	/// <summary>
	/// Finds the player by connection id and returns quietly if there is none yet. CreatePlayer
	/// calls this again, so equipment sent before the player exists still gets applied.
	/// </summary>
	static void ApplyEquipmentToConnection (NetworkConnection conn) {
		PlayerManager playerManager = null;
		foreach (var p in m_Players) {
			if (p.connectionId == conn.connectionId) {
				playerManager = p;
				break;
			}
		}
		if (playerManager == null) {
			return;
		}
		// if the player is already in the game then synchronously apply equipment
		var player = playerManager.m_Instance;
		var playerEquipManager = player.GetComponent<PlayerEquipmentManager>();
		if (Instance.connEquipMap != null && Instance.connEquipMap.ContainsKey (conn)) {
			foreach (var equipPair in Instance.connEquipMap[conn]) {
				var prodCat = equipPair.Key;
				var itemId = equipPair.Value;
				playerEquipManager.OnEquipmentChange (prodCat, itemId);
			}
		}

	}

    public TutorialScript SpawnTutorial()
    {
        // When the ten slots run out, one more slot is computed, so Dequeue always has an item.
        if (tutPositions.Count <= 0)
        {
            //If the player happens to stay in the tutorial for more than the number of possible tutorial instances... they screw themselves a little bit. 
            AddTutorialPosition();
        }

        Vector3 pos = tutPositions.Dequeue();

        GameObject tut = Instantiate(tutPrefab,pos, Quaternion.identity);
        return tut.GetComponent<TutorialScript>();
    }

    public static void CreatePlayer(AddPlayerData data, int points)
    {
        // The tutorial flag is set before the player is added, and an empty uuid from the client
        // gets a fresh one.
        var player = Instantiate(data.PlayerPrefab, data.StartPosition, data.StartRotation);
        //Spawned with it, so that its client hides the leaderboard from the start
        player.GetComponent<TutorialPlayerController>().TutorialStarted = !data.Msg.DoneTutorial;
        var uuid = data.Msg.Uuid == Guid.Empty ? Guid.NewGuid() : data.Msg.Uuid;
        var playerManager = new PlayerManager
        {
            m_Instance = player,
            m_PlayerName = data.Name,
            connectionId = data.Connection.connectionId,
            uuid = uuid
        };
        playerManager.Setup();
        playerManager.experienceManager.ExpUuid = uuid;
        m_Players.Add(playerManager);

        NetworkServer.AddPlayerForConnection(data.Connection, player, data.ControllerId);
        int xp, deaths;
        // Restores experience kept from a death. For example, 1000 kept with a restore factor of
        // 0.5 gives 500, or the ad multiplier is used instead when the reward was watched.
        if (Instance.previousScores.TryGetValue(data.Connection, out xp))
            playerManager.experienceManager.IntakeExperience(data.Msg.WatchedReward ? Instance.GetRewardXp(xp) : Instance.GetRespawnXp(xp));
        if (Instance.previousDeaths.TryGetValue(data.Connection, out deaths))
            player.GetComponent<PlayerDeathCounter>().IntersitialDeathCounter = deaths;
        player.GetComponent<PlayerPointsManager>().SessionId = data.Msg.SessionId;
        player.GetComponent<StatLoader>().SetStatTier(data.Msg.SessionId, points, data.Msg.Purchase);
        // Only a newly generated uuid is sent back with message 62, so the client can present it
        // next time.
        if (data.Msg.Uuid == Guid.Empty)
            data.Connection.Send(62, new ExpUuidMessage(uuid));
        // Applies any equipment that arrived before the player existed.
        ApplyEquipmentToConnection(data.Connection);
        HotNetworkManager.Instance.RaiseOnServerAddedPlayerEvent(player);
	}

    public int GetRespawnXp(int xp)
    {
        // The cast truncates, while CalculateXPOnRespawn rounds. For example, 103 × 0.5 = 51.5
        // gives 51 here but 52 from Mathf.RoundToInt.
        int ret = (int)(xp * XpRestoreOnRespawn);
        return ret;
    }

    public int GetRewardXp(int xp)
    {
        int ret = (int)(xp * XpRewardAdMultiplier);
        return ret;
    }

    public void KillPlayer(GameObject player)
    {
        var conn = player.GetComponent<NetworkIdentity>().connectionToClient;
        //The tutorial's target has no client: it just goes
        if (conn == null)
        {
            NetworkServer.Destroy(player);
            return;
        }
        // Score and death count must be read before NetworkServer.Destroy removes the player's
        // components.
        previousScores[conn] = player.GetComponent<PlayerExperienceManager>().GetCurrentExperience();
        previousDeaths[conn] = GetNumberOfTimesPlayerDied(player);
        if (OnKillPlayer != null)
            OnKillPlayer(conn);
        // The ghost is spawned at the dead player's position and tied to the connection. Message
        // 65 then tells that client which object is its ghost.
        var ghost = Instantiate(playerGhost, player.transform.position, Quaternion.identity);
        ghost.GetComponent<PlayerGhost>().Connection = conn;
        NetworkServer.Spawn(ghost);
        OnGhostSpawned(conn);
        conn.Send(65, new GameObjectMessage(ghost));
        NetworkServer.Destroy(player);
	}

    public override void OnStartServer()
    {
        // Registered on server start so respawn messages reach OnBackToMenu.
        NetworkServer.RegisterHandler(PlayerDeath.PlayerRespawnMessageId, OnBackToMenu);
    }

    //The dead player went back to the menu: its next spawn starts afresh
    private void OnBackToMenu(NetworkMessage netMsg)
    {
        // Removing both entries means CreatePlayer restores nothing, and message 66 acknowledges
        // the client.
        previousScores.Remove(netMsg.conn);
        previousDeaths.Remove(netMsg.conn);
        netMsg.conn.Send(66, new EmptyMessage());
    }

	public static void AddPlayer(AddPlayerData data)
    {
        TutorialScript tutorial = null;
        // A player who has not finished the tutorial gets a tutorial instance. The client is sent
        // its position, and the player starts at the tutorial's spawn point.
        if (!data.Msg.DoneTutorial)
        {
            tutorial = Instance.SpawnTutorial();
            data.Connection.Send(ClientTutorial.SpawnTutorialMsgType, new Vector3Message(tutorial.transform.position));
            data.StartPosition = tutorial.SpawnPosition;
        }
        CreatePlayer(data, ServerSessionPointsManager.Instance.GetPoints(data.Msg.SessionId));
        if (tutorial != null)
        {
            // Relies on CreatePlayer having added this player as the connection's first
            // controller.
            tutorial.Player = data.Connection.playerControllers[0].gameObject;
            tutorial.Player.GetComponent<TutorialPlayerController>().SetTutorial(tutorial);
        }
	}

	public int CalculateXPOnRespawn(GameObject player){
		int xp = player.GetComponent<PlayerExperienceManager>().GetCurrentExperience();
		return Mathf.RoundToInt(xp * xpRestoreOnRespawn);
	}

	public int GetNumberOfTimesPlayerDied(GameObject player)
    {
        return player.GetComponent<PlayerDeathCounter>().IntersitialDeathCounter;
	}

	/// <summary>
	/// The event starts with an empty delegate, so raising it needs no null check.
	/// </summary>
	public static void SetLocalPlayer(GameObject player)
    {
		LocalPlayer = player;
		OnNewLocalPlayer(player);
	}

	//Every sampleTime the server ranks the players and sends the top ones to the clients
	[ServerCallback]
	void Update()
    {
		if (!NetworkServer.active)
			return;

		// Accumulates frame time until sampleTime, which is two seconds, has passed.
		time += Time.deltaTime;
		if (time < sampleTime)
			return;
		time = 0.0f;

		// Sorting happens only when a later player outscores an earlier one.
		if (!ArePlayersSorted())
			m_Players.Sort();
		SetRanks();

		topPlayerDataList.Clear();
		// Copies at most five rows, fewer when there are fewer players.
		for (int i = 0; i < m_Players.Count && i < names.Length - 1; i++)
        {
			PlayerSelfRankingHandler rank = m_Players[i].rankDisplay;
			topPlayerDataList.Add(new topPlayerData {
				playerName = rank.Name,
				weaponName = rank.WeaponName,
				numKills = rank.Kills,
				percentDone = rank.Percent,
				playerColour = rank.PlayerColor
			});
		}
		RpcUpdateTopPlayerFromStruct(topPlayerDataList.ToArray());
	}

	private void SetRanks()
    {
		int rank = 1;
		foreach (PlayerManager player in m_Players)
        {
			player.rankDisplay.WeaponName = player.gunManager.CurrentWeapon.WeaponName;
			player.rankDisplay.Name = player.GetName();
			player.rankDisplay.PlayerColor = player.playerColour.GetPlayersColor();
			player.rankDisplay.Rank = rank++;
			player.rankDisplay.Kills = player.killManager.Kills;
			player.rankDisplay.Percent = player.gunManager.GetPercent();
		}
	}

	private bool ArePlayersSorted()
    {
        //1 so we dont read bad data
		for (int i = 1; i < m_Players.Count; i++) {
			// Any later player with a strictly higher score means the list is unsorted. Ties count
			// as sorted, and lists with zero or one player are always sorted.
			if (m_Players[i].GetScore() > m_Players[i - 1].GetScore()) {
				return false;
			}
		}
		return true;
	}

    //Server and possibly Client side, director should call this SEPERATELY based upon the client or player
	public List<GameManager.topPlayerData> GetTopPlayersData()
    {
		return topPlayerDataList;
	}

	[ClientRpc]
	void RpcUpdateTopPlayerFromStruct(topPlayerData[] data)
    {
        // On clients, the received array replaces the local top-player list.
        topPlayerDataList.Clear();

        for (int i = 0; i < data.Length; ++i)
        {
            topPlayerDataList.Add(data[i]);
        }
    }

	[ServerCallback]
	public int GetPlayersRanking(GameObject player)
    {
		// Returns a 1-based rank. An unknown player gives -1 + 1 = 0, and 0 is also returned when
		// no server is active.
		if (!NetworkServer.active)
			return 0;
		
		int rank = -1;
		PlayerManager pm = GetPlayerManager (player);
		if (pm != null) {
			rank = m_Players.IndexOf(pm);
		}
		return rank + 1;
	}

	public static PlayerManager GetPlayerManager(GameObject player) {
		return m_Players.FirstOrDefault (tmp => tmp.m_Instance == player);
	}

	public PlayerManager GetTopPlayer()
    {
		// Requires at least one player, unlike GetTopPlayerObject, which checks for that.
		return m_Players [0];
	}

	public GameObject GetTopPlayerObject ()
    {
		if (m_Players.Count == 0 || m_Players [0] == null) {
			return null;
		}
		return m_Players [0].m_Instance;
	}

	public void RemovePlayer(GameObject player) {
		// Forces the ranking to refresh on the next Update.
		time = sampleTime;
		PlayerManager pm = null;
		foreach (PlayerManager p in m_Players)
        {
			if (p.m_Instance == player)
            {
				pm = p;
				break;
			}
		}
		if (pm != null) {
			m_Players.Remove (pm);
		}
	}

	void EnablePlayerControl()
    {
		for (int i = 0; i < m_Players.Count; i ++)
			m_Players[i].EnableControl ();
	}

	void DisablePlayerCOntrol()
    {
		for (int i = 0; i < m_Players.Count; i ++)
			m_Players[i].DisableControl ();
	}
}
}
