/*
 * Connects a Photon load-balancing client either to a local server or to the region with the
 * lowest measured ping, then joins or creates a room and turns room events into game callbacks.
 * OnEvent routes event codes to handlers. Tick-stamped events (serialize, death, food, coin,
 * pickup, score) are not applied at once: CacheEventData stores the payload on the sending player,
 * and OnExecEventData, which each spawned player receives as its callback, later decodes it and
 * fires the matching callback or player method. Room properties supply the speed and scoring
 * tables that GetScoringMultiplier and GetBaseSnakeSpeed read, so those properties must arrive
 * first. Service must be called regularly: it removes dead players once their delay has passed,
 * then pumps the base client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Collections;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Ralradex.Snake.WebClient;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;


namespace Ralradex.Snake.Client
{
	/// <summary>
	/// Subclasses the Photon LoadBalancingClient and overrides its event, response and factory
	/// hooks, so the base client builds SnakeRoom and ClientPlayer objects instead of its defaults.
	/// </summary>
	public class SnakeClient : LoadBalancingClient
	{
		/// <summary>
		/// Used as the master server address only when TargetServer is LocalNetwork.
		/// </summary>
		public static string ServerAddress = "photon-dev.example:4530";

		private const float botDisconnectDelayAfterDeath = 3f;	// How many seconds to wait before removing bots after they die

		/// <summary>
		/// PlayerPrefs key for the comma-separated region ping list written by
		/// SaveRegionServerPings.
		/// </summary>
		private const string RegionServerSaveKey = "region-pings";
		/// <summary>
		/// PlayerPrefs key for the region code chosen by the last ConnectToBestRegionServer run.
		/// </summary>
		private const string LastGameServerKey = "LastGameServer";
		/// <summary>
		/// Static, so it must be set before a client is constructed; the constructor and
		/// ConnectToBestRegionServer both branch on it.
		/// </summary>
		public static ServerLocation TargetServer;

		/**
		* Callback delegates
		*/
		public StartGameEvent OnStartGame = delegate { };
		/// <summary>
		/// Receives the shared writer so subscribers can append their own spawn payload; anything
		/// written is sent with the spawn request.
		/// </summary>
		public RequestPlayerSpawnEvent OnRequestingPlayerSpawn = delegate { };
		public SpawnPlayerEvent OnSpawnPlayer = delegate { };
		public Action<ClientPlayer> OnPlayerLeave = delegate { };
		public SpawnFoodEvent OnSpawnFood = delegate { };
		public SpawnCoinEvent OnSpawnCoin = delegate { };
		public Action OnDisconnected = delegate { };
		public Action OnClientOutOfDate = delegate { };
		public RankingUpdateEvent OnRoomRankingUpdate = delegate { };

		/// <summary>
		/// Maps actor ID to the Time.time at which that player's leave handling runs; Service
		/// drains it.
		/// </summary>
		private Dictionary<int, float> destroyPlayerQueue = new Dictionary<int, float>();

		/// <summary>
		/// One reader shared by every handler. Each handler calls BeginRead first, so a handler
		/// must finish reading before it calls another method that reads.
		/// </summary>
		private NetStream streamReader = new NetStream();
		/// <summary>
		/// One writer shared by every send path; BeginWrite resets it and ToArray takes the bytes
		/// out before the next reuse.
		/// </summary>
		private NetStream streamWriter = new NetStream();
		/// <summary>
		/// Reused parameter table for the spawn request only; the handlers' eventData parameters
		/// hide this field.
		/// </summary>
		private Dictionary<byte, object> eventData = new Dictionary<byte, object>();
		/// <summary>
		/// Scratch list that collects expired IDs, so the dictionary is not changed while it is
		/// being enumerated.
		/// </summary>
		private List<int> helperPlayerIDList = new List<int>();

		public string playerNickname = string.Empty;

		private SnakeRoom _snakeRoom;

		// Region pinging
		private RegionServerPing[] regionServerPings;
		/// <summary>
		/// Set by OnOperationResponse when GetRegions returns a nonzero code; it ends the wait loop
		/// in ConnectToBestRegionServer.
		/// </summary>
		private bool getRegionsFailed = false;
		/// <summary>
		/// Once true, and while regionServerPings is non-null, later connects reuse the stored
		/// pings instead of pinging again.
		/// </summary>
		private bool checkedRegionPings = false;
		/// <summary>
		/// True from the start of a region master connection until ConnectedToMasterserver. A
		/// disconnect while it is set discards the ping list.
		/// </summary>
		private bool connectingToRegion = false;

		// Client version
		private string versionString;
		/// <summary>
		/// Flat pairs of (length threshold, multiplier), copied from room properties; null until
		/// the first properties arrive.
		/// </summary>
		private int[] scoringMultipliers;
		/// <summary>
		/// Flat pairs of (length threshold, speed), copied from room properties; null until the
		/// first properties arrive.
		/// </summary>
		private float[] snakeLengthSpeedMapping;

		// Server-sent settings
		private float _turboSpeedFactor;
		/// <summary>
		/// Zero until room properties have been applied.
		/// </summary>
		public float turboSpeedFactor {
			get {
				return _turboSpeedFactor;
			}
		}

		private int _maxSnakeLength;
		/// <summary>
		/// Zero until room properties have been applied.
		/// </summary>
		public int maxSnakeLength {
			get {
				return _maxSnakeLength;
			}
		}

		/// <summary>
		/// Counts echoes of the local player's SerializePlayer events; every 50th echo sends an
		/// analytics measurement and restarts the count.
		/// </summary>
		private int _localPlayerSerializeEventCount = 0;

		/// <summary>
		/// Subscribes to the base client's state changes and to the web client's user-info event,
		/// so custom properties can be set once the user info arrives.
		/// </summary>
		public SnakeClient(ConnectionProtocol protocol) : base(protocol)
		{
			if (TargetServer == ServerLocation.LocalNetwork) {
				MasterServerAddress = ServerAddress;
			} else {
				AppId = "YOUR_PHOTON_APP_ID"; // Hard-coded Photon AppId (only used by deployed client)
			}


			// Client version string is a combonation of platform, revision number to differentiate between clients built from the same version but with code changes
			string buildPlatform;
			string buildRevision;
			switch (Application.platform) {
				case RuntimePlatform.IPhonePlayer:
					buildPlatform = "ios";
					buildRevision = 46.ToString();
					break;
				case RuntimePlatform.Android:
					buildPlatform = "android";
					buildRevision = 17.ToString();
					break;
				default:
					buildPlatform = Application.platform.ToString();
					buildRevision = "0";
					break;
			}
			// For example, an Android build gives "android,10,17"; SetLocalActorProperties sends
			// this string as "c-ver".
			versionString = buildPlatform + ",10," + buildRevision;
			Debug.Log("Client version: " + versionString);

			// Join the lobby automatically after connecting to a master server
			AutoJoinLobby = true;

			OnStateChangeAction += OnStateChanged;

			SnakeWebClient.OnLoadUserInfoSuccess += OnLoadUserInfo;
		}

		/**
		* Region server connection
		*/
		public IEnumerator ConnectToBestRegionServer()
		{
			// Runs as a coroutine that yields one frame per wait step. A local target connects
			// straight away and skips pinging.
			if (TargetServer == ServerLocation.LocalNetwork) {
				ConnectToLocalServer();
				yield break;
			}
			// Pings again if there is no list, or if it was never marked checked; OnStateChanged
			// nulls the list after a failed region connect, which forces a fresh ping.
			if (regionServerPings == null || !checkedRegionPings)
			{
				// Ping master servers to determine network latency to each region server 
				this.ConnectToNameServer();
				// The coroutine gives up without an error if the name server connection drops or
				// is closing.
				while (this.State != ClientState.ConnectedToNameServer)
				{
					if (this.State == ClientState.Disconnected // Failed to connect to name server
						|| this.State == ClientState.Disconnecting)
					{
						yield break;
					}
					yield return null;
				}
								
				getRegionsFailed = false;
				this.OpGetRegions();
				// AvailableRegions stays null until the GetRegions response arrives; a failed
				// response sets getRegionsFailed instead.
				while (AvailableRegions == null)
				{
					if (getRegionsFailed)
					{
						Debug.LogWarning("Get regions failed");
						Disconnect();
						yield break;
					}
					yield return null;
				}

				// Create array of region ping info structs
				RegionServerPing[] newRegionList = new RegionServerPing[AvailableRegions.Length];
				for (int i = 0; i < AvailableRegions.Length; i++)
				{
					newRegionList[i] = new RegionServerPing()
					{
						RegionCode = AvailableRegions[i],
						IPAddressAndPort = AvailableRegionsServers[i],
						Ping = -1	// Set to -1 initially to indicate that the ping has not completed yet
					};
				}

				int pingFailCount = 0;
				Stopwatch stopwatch = new Stopwatch();
                for (int j = 0; j < newRegionList.Length; j++)
                {
					var regionPing = newRegionList[j];
					bool fail = false;
					Debug.Log("SERVER ADDRESS: " + regionPing.IPAddressAndPort);
					// Ping each region server
					var pinger = Pinger.Create();
					pinger.Ping(regionPing.IPAddressAndPort);
					stopwatch.Reset();
					stopwatch.Start();

					while (!pinger.isDone)
					{
						// Elapsed.Seconds is the seconds part of the time, which works as a
						// 5-second timeout because the loop ends well before a full minute passes.
						if (stopwatch.Elapsed.Seconds >= 5)
						{
							fail = true;
							break;
						}
						yield return null;
					}
					stopwatch.Stop();

					if (fail)
					{
						// A failed ping is stored as Int32.MaxValue. GetBestRegionServer keeps
						// only pings strictly below its Int32.MaxValue start, so a failed region
						// is never chosen.
						newRegionList[j].Ping = Int32.MaxValue;
						pingFailCount++;
					}
					else
					{
						newRegionList[j].Ping = pinger.time;
						Debug.Log("PING TIME: " + pinger.time);
					}
					// Each pinger object is destroyed after use, whether or not it timed out.
					UnityEngine.Object.Destroy(pinger.gameObject);
                }

				// If we were unable to ping any of the region servers, give up and disconnect
				if (pingFailCount == newRegionList.Length)
				{
					Debug.LogError("Region pings failed");
					Disconnect();
					yield break;
				}

				regionServerPings = newRegionList;
				checkedRegionPings = true;

				// Pinging spans many frames, so the connection may have been closed in the
				// meantime. The new pings are kept, but no region connect is started.
				if (!IsConnected)	// Early out in case the user was jolly and pressed the return to lobby button when they suffered failure
				{
					yield break;
				}
			}

			RegionServerPing bestRegion;
			// The return value is ignored. With no usable region, bestRegion keeps its default
			// fields and its RegionCode is passed on as it is.
			GetBestRegionServer(out bestRegion);

			connectingToRegion = true;
			PlayerPrefs.SetString(LastGameServerKey, bestRegion.RegionCode);
			ConnectToRegionMaster(bestRegion.RegionCode);
		}

		/// <summary>
		/// Returns the region saved by the last ConnectToBestRegionServer, or an empty string if
		/// none was saved.
		/// </summary>
		public string GetLastServerRegionCode()
		{
			return PlayerPrefs.GetString(LastGameServerKey, string.Empty);
		}

		public void ConnectDebugger()
		{
			// Raised as a reliable event with no content.
			OpRaiseEvent((byte)EventCode.ConnectDebugger, null, true, RaiseEventOptions.Default);
		}

		/// <summary>
		/// Sends the local player's pending commands reliably as an ExecCommand event. Nothing is
		/// sent outside a room or when the player wrote nothing.
		/// </summary>
		public void SendCommandToServer()
		{
			if (State != ClientState.Joined)
			{
				return;
			}
			streamWriter.BeginWrite();
			((ClientPlayer)LocalPlayer).SendCommandToServer(streamWriter);

			if (streamWriter.Count > 0)
			{
				OpRaiseEvent((byte)EventCode.ExecCommand, streamWriter.ToArray(), true, RaiseEventOptions.Default);
			}
		}

		/// <summary>
		/// Uses the same ExecCommand code as SendCommandToServer, but is sent unreliably, so a lost
		/// state update is not resent.
		/// </summary>
		public void NetSerialize()
		{
			if (State != ClientState.Joined)
			{
				return;
			}
			streamWriter.BeginWrite();
			((ClientPlayer)LocalPlayer).NetSerialize(streamWriter);

			if (streamWriter.Count > 0)
			{
				OpRaiseEvent((byte)EventCode.ExecCommand, streamWriter.ToArray(), false, RaiseEventOptions.Default);
			}
		}

		/// <summary>
		/// Call this each frame. It first handles delayed removals, then lets the base client send
		/// and dispatch, so events handled in this call still see players whose delay has just run
		/// out.
		/// </summary>
		public void Service()
		{
			if (CurrentRoom != null) {

				// Check to see if there are any disconnected players that need to be removed
				if (destroyPlayerQueue.Count > 0) {
					helperPlayerIDList.Clear();
					// An entry runs once Time.time reaches its deadline. A player already gone
					// from the room is skipped, but its entry is still removed.
					foreach (KeyValuePair<int, float> entry in destroyPlayerQueue) {
						if (Time.time >= entry.Value) {
							var player = _snakeRoom.GetPlayerByID(entry.Key);
							if (player != null) {
								player.HandleLeaveEvent();
							}
							helperPlayerIDList.Add(entry.Key);
						}
					}
					foreach (var id in helperPlayerIDList) {
						destroyPlayerQueue.Remove(id);
					}
					helperPlayerIDList.Clear();
				}
			}

			base.Service();
		}

		public void OnPlayerLeaveSyncArea(ClientPlayer player)
		{
			_snakeRoom.RemoveRemotePlayer(player);
		}

		public void AddPlayerToRoom(ClientPlayer player)
		{
			_snakeRoom.AddRemotePlayer(player);
		}

		public ClientPlayer GetOrCreateRemotePlayer(int actorID, string nickname)
		{
			var player = _snakeRoom.GetPlayerByID(actorID);
			if (player == null)
			{
				player = _snakeRoom.CreateRemotePlayer(nickname, actorID, null);
			}
			return player;
		}

		/// <summary>
		/// Keeps the multiplier of the last pair whose threshold the length reaches, and stops at
		/// the first threshold above it, so thresholds must ascend. Example: with [0,1,50,2,200,3]
		/// and length 120, the pairs give 1, then 2, then stop at 200, so the result is 2. A length
		/// below the first threshold gives 1.
		/// </summary>
		public int GetScoringMultiplier(int snakeLength)
		{
			int multi = 1;
			for (int i = 0; i < scoringMultipliers.Length; i += 2) {
				if (snakeLength >= scoringMultipliers[i]) {
					multi = scoringMultipliers[i + 1];
				} else {
					break;
				}
			}
			return multi;
		}

		/// <summary>
		/// Returns the speed of the first pair whose threshold the length reaches, so thresholds
		/// must be in descending order. Example: with [100,5,0,8] and length 50, 100 fails, 0
		/// passes, and the result is 8. If no pair matches, the last array element is returned,
		/// which is the speed of the last pair.
		/// </summary>
		public float GetBaseSnakeSpeed(int snakeLength)
		{
			for (int i = 0; i < snakeLengthSpeedMapping.Length; i += 2) {
				if (snakeLength >= snakeLengthSpeedMapping[i]) {
					return snakeLengthSpeedMapping[i + 1];
				}
			}
			return snakeLengthSpeedMapping[snakeLengthSpeedMapping.Length - 1];
		}

		private void ConnectToLocalServer() {
			// A false result means the connect attempt did not start, and only a log line records
			// it.
			bool isConnecting = this.Connect(this.MasterServerAddress, string.Empty, this.AppVersion, this.playerNickname, null);
			if (!isConnecting) {
				Debug.Log("Fail to connect to: " + this.MasterServerAddress);
			}
		}

		/// <summary>
		/// Tracks the region-connect phase and reacts to joining and disconnecting.
		/// </summary>
		private void OnStateChanged(ClientState state)
		{

			switch (state)
			{
				case ClientState.Disconnected:
					OnDisconnect();

					// If we're still in the process of connecting to a region server, something went wrong, go back the range check and try again
					if (connectingToRegion)
					{
						regionServerPings = null;
						connectingToRegion = false;
					}
					break;
				case ClientState.Joined:
					// Spawn the local player
					RequestPlayerSpawn();
					break;
				case ClientState.ConnectingToMasterserver:
					connectingToRegion = true;
					break;
				case ClientState.ConnectedToMasterserver:
					connectingToRegion = false;
					break;
				default:
					break;
			}
		}

		// Called when any photon event is fired
		public override void OnEvent(EventData eventData)
		{
			#region Trigger by Photon
			// A remote player's leave is handled here and then returns, so the base client never
			// sees it. The local player's own leave is handled here as well and then also goes
			// through base.OnEvent and the switch.
			if (eventData.Code == (byte)PunEventCode.PLAYER_LEFT) {

				bool localLeftEvent = (int)eventData[ParameterCode.ActorNr] == LocalPlayer.ID;

				HandlePlayerLeave(eventData);

				if (!localLeftEvent) {
					return;
				}
			}
			#endregion

			// The base client runs first, so its own room and player bookkeeping is done before
			// the handlers below read it.
			base.OnEvent(eventData);

			switch (eventData.Code)
			{
				case (byte)EventCode.SerializePlayer:
					HandleSerializePlayerEvent(eventData);
					break;

				case (byte)EventCode.SpawnPlayer:
					HandleSpawnPlayerEvent(eventData);
					break;

				case (byte)EventCode.PlayerDies:
					HandlePlayerDies(eventData);
					break;

				case (byte)EventCode.SpawnFood:
					HandleSpawnFoodEvent(eventData);
					break;

				case (byte)EventCode.SpawnCoin:
					HandleSpawnCoinEvent(eventData);
					break;

				case (byte)EventCode.SnakePickupCoin:
					HandleSnakePickupCoinEvent(eventData);
					break;

				case (byte)EventCode.SnakeScore:
					HandleSnakeScore(eventData);
					break;

				case (byte)EventCode.RoomRankingUpdate:
					HandleRoomRankingUpdate(eventData);
					break;

				case (byte)EventCode.PlayerRankUpdate:
					HandlePlayerRankUpdate(eventData);
					break;

				case (byte)EventCode.SwitchActorId:
					HandleSwitchActorId(eventData);
					break;

				case (byte)PunEventCode.MASTER_CLIENT_LEFT:
				case (byte)PunEventCode.NEW_MASTER_CLIENT:
					// Only a client waiting in the lobby reacts, by joining or creating a room.
					if (State == ClientState.JoinedLobby) {
						JoinOrCreateRoom();
					}
					break;

				case (byte)PunEventCode.PROPERTIES_CHANGED:
					HandlePropertiesChanged(eventData);
					break;

				case (byte)EventCode.DebugInfo:
					HandleDebuggerEvent(eventData);
					break;
			}
		}

		/// <summary>
		/// Calls the base handler first, then deals with failed or successful room entry and failed
		/// region queries.
		/// </summary>
		public override void OnOperationResponse(OperationResponse operationResponse)
		{
			base.OnOperationResponse(operationResponse);
			switch (operationResponse.OperationCode) {
				case (byte)OperationCode.JoinGame:
				case (byte)OperationCode.CreateGame:
					if(operationResponse.ReturnCode != 0) {
						// Only this debug message triggers the disconnect and the out-of-date
						// callback; other failures are left to the base client.
						if(operationResponse.DebugMessage == "client-outdated") {
							Disconnect();
							if(OnClientOutOfDate != null) {
								OnClientOutOfDate();
							}
						}
					} else if(operationResponse.OperationCode == (byte)OperationCode.JoinGame) {
						HandleJoinEvent();
					}
					break;
				case (byte)OperationCode.GetRegions:
					if (operationResponse.ReturnCode != 0) {
						getRegionsFailed = true;
					}
					break;
			}
		}

		/// <summary>
		/// Joins the first listed room with a free slot, in RoomInfoList's enumeration order. It
		/// creates a room only when no room has space.
		/// </summary>
		private void JoinOrCreateRoom()
		{
			var key = "/photon/syncInterval";
			_localPlayerSerializeEventCount = 0;
			// Records the start time of the sync-interval measurement that
			// HandleSerializePlayerEvent closes after 50 local echoes.
			FunplusRUMEvent.Instance.AddProperty(key, "requestTs", FunplusDataEvent.GetUnixTimestamp(DateTime.UtcNow));
			// Try to join a room, otherwise create one
			foreach (var room in RoomInfoList) {
				if (room.Value.PlayerCount < room.Value.MaxPlayers) {
					OpJoinRoom(room.Value.Name, null);
					return;
				}
			}
			OpCreateRoom(null, null, TypedLobby.Default, null);
		}

		/// <summary>
		/// The request carries the nickname plus whatever OnRequestingPlayerSpawn subscribers
		/// wrote. The content key is left out when they wrote nothing.
		/// </summary>
		private void RequestPlayerSpawn()
		{
			// Generate the event data to inform other clients to spawn your character
			eventData.Clear();
			eventData.Add((byte)EventParam.Nickname, playerNickname);
			streamWriter.BeginWrite();
			OnRequestingPlayerSpawn(streamWriter);
			if (streamWriter.Count > 0)
			{
				eventData.Add(ParameterCode.CustomEventContent, streamWriter.ToArray());
			}
			OpRaiseEvent((byte)EventCode.SpawnPlayer, eventData, true, RaiseEventOptions.Default);
		}

		/// <summary>
		/// Layout: move tick, then at least 10 more entries. The nickname, color and three skin
		/// ints are read here, and the rest is left in the stream for the OnSpawnPlayer subscriber.
		/// </summary>
		private void HandleSpawnPlayerEvent(EventData eventData)
		{
			int actorID = (int)eventData.Parameters[ParameterCode.ActorNr];
			object[] data = (object[])eventData[ParameterCode.CustomEventContent];

			streamReader.BeginRead(data);
			int moveTick = (int)streamReader.ReadNext();
			if (streamReader.RemainingCount() < 10) { // Invalid length if not 10
				throw new Exception("Invalid player spawn data.");
			}

			string nickname = (string)streamReader.ReadNext();
			byte playerColor = (byte)streamReader.ReadNext();
			int[] skinData = new int[3];
			skinData[0] = (int)streamReader.ReadNext();
			skinData[1] = (int)streamReader.ReadNext();
			skinData[2] = (int)streamReader.ReadNext();

			var player = _snakeRoom.GetPlayerByID(actorID);
			if (player != null) {
				player.NickName = nickname;
			}
			OnSpawnPlayer(actorID, nickname, playerColor, skinData, streamReader);
			// The player is looked up again after the callback and used without a null check, so
			// OnSpawnPlayer must leave a player registered for this actor.
			player = _snakeRoom.GetPlayerByID(actorID);
			// Routes this player's cached events back to OnExecEventData.
			player.OnExecEventData = OnExecEventData;

			var snakePlayer = PlayerManager.GetPlayerByActorID(actorID);
			snakePlayer.MoveTick = moveTick;

		}

		/// <summary>
		/// The local player gets its custom properties at once if the web session is already known;
		/// otherwise OnLoadUserInfo sets them later.
		/// </summary>
		protected internal override Player CreatePlayer(string actorName, int actorNumber, bool isLocal,
			Hashtable actorProperties)
		{
			var player = ClientPlayer.Create(actorName, actorNumber, isLocal, actorProperties);

			if (isLocal) {
				SetLocalActorProperties(player);
			}

			return player;
		}
		
		/// <summary>
		/// Keeps the room in _snakeRoom, which every handler uses for player lookup. Null options
		/// are replaced with defaults.
		/// </summary>
		protected internal override Room CreateRoom(string roomName, RoomOptions opt)
		{
			_snakeRoom = new SnakeRoom(roomName, (opt != null) ? opt : new RoomOptions());
			return _snakeRoom;
		}

		/// <summary>
		/// An event from an unknown player is first treated as a spawn, since the payload is read
		/// with the spawn layout. The payload is then cached for execution at its tick.
		/// </summary>
		private void HandleSerializePlayerEvent(EventData eventData)
		{
			int actorID = (int)eventData.Parameters[ParameterCode.ActorNr];

			var player = _snakeRoom.GetPlayerByID(actorID);
			var snakePlayer = PlayerManager.GetPlayerByActorID(actorID);
			if (player == null || snakePlayer == null) {
				HandleSpawnPlayerEvent(eventData);
			}

			object buffer = null;
			eventData.Parameters.TryGetValue(ParameterCode.CustomEventContent, out buffer);
			if (buffer != null) {
				CacheEventData(actorID, (byte)EventCode.SerializePlayer, buffer);
			}

			// player still holds the lookup made before any spawn above, so the first event that
			// spawned a player does not advance the counter.
			if (player != null) {
				if (player.IsLocal) {
					if (++_localPlayerSerializeEventCount == 50) {
						var key = "/photon/syncInterval";
						FunplusRUMEvent.Instance.AddProperty(key, "serviceName", key);
						FunplusRUMEvent.Instance.AddProperty(key, "httpUrl", "SerializePlayerEvent");
						FunplusRUMEvent.Instance.AddProperty(key, "httpStatus", "200");
						FunplusRUMEvent.Instance.AddProperty(key, "responseTs", FunplusDataEvent.GetUnixTimestamp(DateTime.UtcNow));
						FunplusRUMEvent.Instance.Send(key);
						_localPlayerSerializeEventCount = 0;
						FunplusRUMEvent.Instance.AddProperty(key, "requestTs", FunplusDataEvent.GetUnixTimestamp(DateTime.UtcNow));
					}
				}
			}
			
		}

		/// <summary>
		/// Notifies subscribers, runs the player's leave handling, then destroys the player.
		/// Unknown actors are ignored.
		/// </summary>
		private void HandlePlayerLeave(EventData eventData)
		{
			int actorID = (int)eventData.Parameters[ParameterCode.ActorNr];

			var player = _snakeRoom.GetPlayerByID(actorID);
			if (player == null) {
				return;
			}

			OnPlayerLeave(player);
			player.HandleLeaveEvent();
			_snakeRoom.DestroyRemotePlayer(player);
		}

		/// <summary>
		/// Only caches the payload; OnExecPlayerDies applies it when the player reaches that tick.
		/// </summary>
		private void HandlePlayerDies(EventData eventData)
		{
			int actorID = (int)eventData.Parameters[ParameterCode.ActorNr];

			object data = null;
			eventData.Parameters.TryGetValue(ParameterCode.CustomEventContent, out data);
			if (data != null) {
				CacheEventData(actorID, (byte)EventCode.PlayerDies, data);
			}
		}

		private void HandleSpawnFoodEvent(EventData eventData)
		{
			int actorID = (int)eventData.Parameters[ParameterCode.ActorNr];
			object data = null;
			eventData.Parameters.TryGetValue(ParameterCode.CustomEventContent, out data);
			if (data != null) {
				CacheEventData(actorID, (byte)EventCode.SpawnFood, data);
			}
		}

		private void HandleSpawnCoinEvent(EventData eventData)
		{
			int actorID = (int)eventData.Parameters[ParameterCode.ActorNr];
			object data = null;
			eventData.Parameters.TryGetValue(ParameterCode.CustomEventContent, out data);
			if (data != null) {
				CacheEventData(actorID, (byte)EventCode.SpawnCoin, data);
			}
		}

		private void HandleSnakePickupCoinEvent(EventData eventData)
		{
			int actorID = (int)eventData.Parameters[ParameterCode.ActorNr];
			object data = null;
			eventData.Parameters.TryGetValue(ParameterCode.CustomEventContent, out data);
			if (data != null) {
				CacheEventData(actorID, (byte)EventCode.SnakePickupCoin, data);
			}
		}

		/// <summary>
		/// Hands the whole payload to the debugger, which reads from the shared stream.
		/// </summary>
		private void HandleDebuggerEvent(EventData eventData)
		{
			object[] data = (object[])eventData.Parameters[ParameterCode.CustomEventContent];
			streamReader.BeginRead(data);
			RemoteDebugger.ProcessDebugEvent(streamReader);
		}

		private void HandlePropertiesChanged(EventData eventData)
		{
			// A target actor of 0 marks a change to room properties; player property changes are
			// ignored here.
			int targetActorNr = (int)eventData[ParameterCode.TargetActorNr];
			if (targetActorNr == 0) {
				// Room properties changed
				HandleRoomPropertiesChanged((Hashtable)eventData[ParameterCode.Properties]);
			}
		}

		/// <summary>
		/// Clears the local player's cached events before applying the new settings, so events
		/// cached under the old settings are not executed afterwards.
		/// </summary>
		private void HandleRoomPropertiesChanged(Hashtable roomProperties)
		{
			SnakeEvent.OnJoinedRoom();

			((ClientPlayer)LocalPlayer).RemoveAllEventData();

			int mapWidth = (int)roomProperties[RoomProperties.MapWidth];
			int mapHeight = (int)roomProperties[RoomProperties.MapHeight];
			float syncAreaSize = (float)roomProperties[RoomProperties.SyncAreaSize];
			_turboSpeedFactor = (float)roomProperties[RoomProperties.TurboSpeedFactor];
			_maxSnakeLength = (int)roomProperties[RoomProperties.MaxSnakeLength];
			object[] mapping = (object[])roomProperties[RoomProperties.ScoringMultipliers];
			scoringMultipliers = new int[mapping.Length];
			// The loop runs backward, but each index maps to itself, so the order is kept; every
			// element is cast from object.
			for (int i = mapping.Length - 1; i >= 0; i--) {
				scoringMultipliers[i] = (int)mapping[i];
			}
			mapping = (object[])roomProperties[RoomProperties.SnakeSpeedMapping];
			snakeLengthSpeedMapping = new float[mapping.Length];
			for (int i = mapping.Length - 1; i >= 0; i--) {
				snakeLengthSpeedMapping[i] = (float)mapping[i];
			}
			// Raised after the tables are filled, so subscribers can already use the speed and
			// scoring lookups.
			OnStartGame(mapWidth, mapHeight, syncAreaSize);
		}

		/// <summary>
		/// A master client is left out, so HandleRoomPropertiesChanged runs only when the joiner is
		/// not the master.
		/// </summary>
		private void HandleJoinEvent()
		{
			// If we are not the master client, apply the properties the room already has
			if (!LocalPlayer.IsMasterClient && _snakeRoom != null) {
				HandleRoomPropertiesChanged(_snakeRoom.CustomProperties);
			}
		}

		/// <summary>
		/// Clears pending removals and destroys the room, so no stale players or timers carry over
		/// into the next connection.
		/// </summary>
		private void OnDisconnect()
		{
			OnDisconnected();

			destroyPlayerQueue.Clear();
			if (_snakeRoom != null) {
				_snakeRoom.Destroy();
				_snakeRoom = null;
			}
		}

		private void HandleSnakeScore(EventData eventData)
		{
			int actorID = (int)eventData.Parameters[ParameterCode.ActorNr];
			object data = null;
			eventData.Parameters.TryGetValue(ParameterCode.CustomEventContent, out data);
			if (data != null) {
				CacheEventData(actorID, (byte)EventCode.SnakeScore, data);
			}
		}

		/// <summary>
		/// Layout: actor ID, nickname, rank.
		/// </summary>
		private void HandleRoomRankingUpdate(EventData eventData)
		{
			object[] data = (object[])eventData.Parameters[ParameterCode.CustomEventContent];
			streamReader.BeginRead(data);
			int actorID = (int)streamReader.ReadNext();
			string nickname = (string)streamReader.ReadNext();
			int rank = (int)streamReader.ReadNext();
			if (OnRoomRankingUpdate != null) {
				OnRoomRankingUpdate.Invoke(actorID, nickname, rank);
			}
		}

		/// <summary>
		/// Layout: one int, the local player's new rank.
		/// </summary>
		private void HandlePlayerRankUpdate(EventData eventData)
		{
			object[] data = (object[])eventData.Parameters[ParameterCode.CustomEventContent];
			streamReader.BeginRead(data);
			var player = (ClientPlayer)LocalPlayer;
			if (player != null) {
				player.HandlePlayerRankUpdate((int)streamReader.ReadNext());
			}

		}

		/// <summary>
		/// Removes the player, changes its ID, then adds it back, so the room registers it under
		/// the new ID. Layout: one int, the new ID.
		/// </summary>
		private void HandleSwitchActorId(EventData eventData)
		{
			int actorID = (int)eventData.Parameters[ParameterCode.ActorNr];

			object[] data = (object[])eventData.Parameters[ParameterCode.CustomEventContent];
            streamReader.BeginRead(data);

            ClientPlayer player = _snakeRoom.GetPlayerByID(actorID);
            _snakeRoom.RemoveRemotePlayer(player);
            player.HandleSwitchId((int)streamReader.ReadNext());
            _snakeRoom.AddRemotePlayer(player);

		}

		/// <summary>
		/// Returns false and a default result when there is no list, or when every ping is
		/// Int32.MaxValue. Example: pings [80, MaxValue, 40] select index 2.
		/// </summary>
		public bool GetBestRegionServer(out RegionServerPing result)
		{
			result = new RegionServerPing();
			if (regionServerPings == null)
			{
				return false;
			}
			int lowestPing = Int32.MaxValue;
			int lowestPingIndex = -1;
			for (var i = 0; i < regionServerPings.Length; i++)
			{
				if (regionServerPings[i].Ping < lowestPing)
				{
                    lowestPingIndex = i;
					lowestPing = regionServerPings[i].Ping;
				}
			}
			if (lowestPingIndex != -1)
			{
				result = regionServerPings[lowestPingIndex];
			}
			return (lowestPingIndex != -1);
		}
		
		/// <summary>
		/// Format: the count, then code, address and ping per region, all joined by commas, e.g.
		/// "2,a,x,40,b,y,120". An empty or null list deletes the key.
		/// </summary>
		private void SaveRegionServerPings()
		{
			if (regionServerPings != null && regionServerPings.Length > 0)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(regionServerPings.Length);
				foreach (RegionServerPing rp in regionServerPings)
				{
					sb.Append(',');
					sb.Append(rp.RegionCode);
					sb.Append(',');
					sb.Append(rp.IPAddressAndPort);
					sb.Append(',');
					sb.Append(rp.Ping);
				}
				PlayerPrefs.SetString(RegionServerSaveKey, sb.ToString());
			}
			else
			{
				PlayerPrefs.DeleteKey(RegionServerSaveKey);
			}
		}

		/// <summary>
		/// Reads the format written by SaveRegionServerPings: the count first, then three fields
		/// per region. A missing key leaves the current list unchanged.
		/// </summary>
		private void LoadRegionServerPings()
		{
			string save = PlayerPrefs.GetString(RegionServerSaveKey, null);
			if (string.IsNullOrEmpty(save))
			{
				return;
			}
			string[] split = save.Split(',');
			var numRegions = Int32.Parse(split[0]);
			regionServerPings = new RegionServerPing[numRegions];
			int splitIndex = 1;
			for (int i = 0; i < regionServerPings.Length; i++)
			{
				regionServerPings[i] = new RegionServerPing()
				{
					RegionCode = split[splitIndex++],
					IPAddressAndPort = split[splitIndex++],
					Ping = Int32.Parse(split[splitIndex++])
				};
			}
		}

		/// <summary>
		/// Its empty body discards the base client's debug messages.
		/// </summary>
		public override void DebugReturn(DebugLevel level, string message)
		{
		}

		/// <summary>
		/// Peeks the move tick so the OnExec methods can still read or skip it. The event is
		/// dropped if the player or its snake is unknown, if the same tick and type is already
		/// cached, or if the tick is older than the player's MaxMoveTick.
		/// </summary>
		private void CacheEventData(int actorID, byte eventType, object buffer) {
    		streamReader.BeginRead((object[])buffer);
    		int moveTick = (int)streamReader.PeekNext();

    		var snakePlayer = PlayerManager.GetPlayerByActorID(actorID);
    		var photonPlayer = _snakeRoom.GetPlayerByID(actorID);
    		if (photonPlayer == null || snakePlayer == null) {
    			return;
    		}

    		if (photonPlayer.HasEventData(moveTick, eventType) || moveTick < photonPlayer.MaxMoveTick) {
    			return;
    		}

    		photonPlayer.AddEventData(moveTick, eventType, buffer);
    	}

    	/// <summary>
    	/// Called back by a player with a cached payload; dispatches by event type. Unlisted types
    	/// are ignored.
    	/// </summary>
    	private void OnExecEventData(int actorID, byte eventType, object[] buffer) {
    		switch (eventType) {
    			case (byte)EventCode.SerializePlayer:
    				OnExecSerializePlayer(actorID, buffer);
    				break;
    			case (byte)EventCode.PlayerDies:
    				OnExecPlayerDies(actorID, buffer);
    				break;
    			case (byte)EventCode.SpawnFood:
    				OnExecSpawnFood(actorID, buffer);
    				break;
    			case (byte)EventCode.SpawnCoin:
    				OnExecSpawnCoin(actorID, buffer);
    				break;
    			case (byte)EventCode.SnakePickupCoin:
    				OnExecSnakePickupCoin(actorID, buffer);
    				break;
    			case (byte)EventCode.SnakeScore:
    				OnExecSnakeScore(actorID, buffer);
    				break;
    		}
    	}

    	/// <summary>
    	/// The stream is handed over from the start, tick included.
    	/// </summary>
    	private void OnExecSerializePlayer(int actorID, object[] buffer) {
    		streamReader.BeginRead(buffer);
    		var player = _snakeRoom.GetPlayerByID(actorID);
    		if (player != null) {
    			player.HandleNetSerializeEvent(streamReader);
    		}
    	}

    	/// <summary>
    	/// Layout: tick, score, gold, snake rebuild data, cause byte, and an optional attacker
    	/// actor ID with the killer's ID string. RebuildSnake must read exactly its own part,
    	/// because the cause is read right after it.
    	/// </summary>
    	private void OnExecPlayerDies(int actorID, object[] buffer) {
    		ClientPlayer attacker = null;
    		streamReader.BeginRead(buffer);
    		streamReader.Skip(1);

    		int score = (int)streamReader.ReadNext();
    		int gold = (int)streamReader.ReadNext();
    		var snakePlayer = PlayerManager.GetPlayerByActorID(actorID);
    		if (snakePlayer != null) {
    			snakePlayer.RebuildSnake(streamReader);
    		}

    		SnakeDeathCause cause = (SnakeDeathCause)(byte)streamReader.ReadNext();
    		string killerFunplusID = null;
    		if (streamReader.RemainingCount() > 0) {
    			int attackerActorID = (int)streamReader.ReadNext();
    			attacker = _snakeRoom.GetPlayerByID(attackerActorID);
    			killerFunplusID = (string)streamReader.ReadNext();
    		}

    		var player = _snakeRoom.GetPlayerByID(actorID);

    		if (player != null) {
    			player.HandleScorerChange(score);
    			player.HandleDeathEvent(cause, attacker, killerFunplusID, gold);
    			// Schedules the leave handling botDisconnectDelayAfterDeath seconds from now.
    			// Dictionary.Add throws if this actor already has a pending entry.
    			destroyPlayerQueue.Add(player.ID, Time.time + botDisconnectDelayAfterDeath);
    		}
    		
    	}

    	/// <summary>
    	/// Layout: tick, then the coin value passed to the player.
    	/// </summary>
    	private void OnExecSnakePickupCoin(int actorID, object[] buffer) {
    		streamReader.BeginRead(buffer);
    		streamReader.Skip(1);

    		var player = _snakeRoom.GetPlayerByID(actorID);
    		if (player != null) {
    			player.HandlePickupCoinEvent((int)streamReader.ReadNext());
    		}
    	}

    	/// <summary>
    	/// Ticks older than Food.LastMoveTick are ignored; an equal tick is applied again. Layout:
    	/// for each FoodTypes value in enum order, a count followed by that many (id, packed
    	/// position) pairs.
    	/// </summary>
    	private void OnExecSpawnFood(int actorID, object[] buffer) {
    		var snakePlayer = PlayerManager.GetPlayerByActorID(actorID);

    		streamReader.BeginRead(buffer);
    		int moveTick = (int)streamReader.ReadNext();
    		if (moveTick >= Food.LastMoveTick) {

    			int index = 0;
    			int[] data = (int[])streamReader.ReadNext();
    			int foodTypeCount = Enum.GetValues(typeof(FoodTypes)).Length;
    			int foodId = 0;
    			int compressedPosition;
    			int x;
                int y;
                Vector3 position = Vector3.zero;

    			for (int i = 0; i < foodTypeCount; i++) {
    				int numFood = data[index++];
    				for (int j = 0; j < numFood; j++) {
    					foodId = data[index++];
    					compressedPosition = data[index++];
    					// The high 16 bits hold x and the low 16 hold y; for example, 0x00030005
    					// gives tile (3, 5).
    					x = compressedPosition >> 16;
    					y = compressedPosition & 0x0000ffff;
    					SnakeUtil.TileCoordinateToWorldPosition(ref position, x, y);
    					OnSpawnFood(foodId, (FoodTypes)i, position, moveTick);
    				}
    			}

    			// Clears food from before this tick that sync did not confirm, then advances the
    			// tick.
    			Food.RemoveNoSyncFood(moveTick - 1);
    			Food.LastMoveTick = moveTick;
    		}
    		
    	}

		/// <summary>
		/// Reads (id, position) entries until the stream is empty. A coin whose position
		/// CheckHeadPosition reports as the sender's head is not spawned. Ticks older than
		/// Gold.LastMoveTick are ignored.
		/// </summary>
		private void OnExecSpawnCoin(int actorID, object[] buffer) {
			var snakePlayer = PlayerManager.GetPlayerByActorID(actorID);

    		streamReader.BeginRead(buffer);
    		int goldID = 0;
    		Vector3 position = Vector3.zero;

    		int moveTick = (int)streamReader.ReadNext();
    		if (moveTick >= Gold.LastMoveTick) {
    			while (streamReader.RemainingCount() > 0) {
    				goldID = (int)streamReader.ReadNext();
    				position = NetStreamClientEx.TileCoordinateToWorldPosition(streamReader);
                    if (snakePlayer.CheckHeadPosition(position) == false) {
                        OnSpawnCoin(goldID, position, moveTick);
                    }
    			}

    			Gold.RemoveNoSyncGold(moveTick - 1);
    			Gold.LastMoveTick = moveTick;
    		}
    		
    	}

    	/// <summary>
    	/// Layout: tick, then the new score.
    	/// </summary>
    	private void OnExecSnakeScore(int actorID, object[] buffer) {
    		streamReader.BeginRead(buffer);
    		streamReader.Skip(1);

    		int score = (int)streamReader.ReadNext();
    		var player = _snakeRoom.GetPlayerByID(actorID);
    		if (player != null) {
    			player.HandleScorerChange(score);
    		}
    	}

    	/// <summary>
    	/// Fires after the web user info loads, so the properties are set even when the local
    	/// player was created before the session was known.
    	/// </summary>
    	private void OnLoadUserInfo(Dictionary<string, object> info) {
    		SetLocalActorProperties(LocalPlayer);
    	}

    	/// <summary>
    	/// Does nothing without a web client or with an empty user or session ID. Otherwise it
    	/// sends the client version string, user ID and session ID as the player's custom
    	/// properties.
    	/// </summary>
    	private void SetLocalActorProperties(Player player) {
    		var webClient = SnakeWebClient.instance;
    		if (webClient == null || string.IsNullOrEmpty(webClient.userId) || string.IsNullOrEmpty(webClient.SessionID)) {
    			return;
    		}
    		var customProperties = new Hashtable();
    		customProperties.Add("c-ver", versionString);
    		customProperties.Add("fpid", webClient.userId);
    		customProperties.Add("session_id", webClient.SessionID);
    		player.SetCustomProperties(customProperties, null, null);
    	}
	}
}
