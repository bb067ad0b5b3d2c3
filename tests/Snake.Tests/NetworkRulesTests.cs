using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Ralradex.Core;
using Ralradex.Snake;
using Ralradex.Snake.Client;
using UnityEngine;
using Xunit;

namespace Snake.Tests
{
	// The rules the round rests on, in process: each test runs on fresh copies of the game and its stand-ins (their
	// statics, e.g. the game's static events, start empty as in a new process), builds the main scene, plays until its
	// snake is spawned from the game-server stand-in's answers, then hands the client events as the server would.
	public class NetworkRulesTests
	{
		static SnakeClient client;
		static ClientPlayer local;

		// (in the fresh copy) builds the scene, plays until the snake is spawned, then runs the test
		static void Play(string test)
		{
			SnakeScene.Build(0, null, Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			try
			{
				EngineHost.Wait(5);
				GameManager.instance.ConnectAndPlay();
				EngineHost.Execute("key LeftArrow");    // the controls tutorial
				EngineHost.Wait(1);
				client = NetworkManager.Client;
				local = (ClientPlayer)client.LocalPlayer;
				Assert.NotNull(PlayerManager.localPlayer);
				typeof(NetworkRulesTests).GetMethod(test, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			}
			finally
			{
				SnakeScene.Stop();
			}
		}

		static void InFreshGame(Action test)
		{
			var game = new FreshGame();
			using (game.EnterContextualReflection())
			{
				try
				{
					game.LoadFromAssemblyPath(typeof(NetworkRulesTests).Assembly.Location).GetType(typeof(NetworkRulesTests).FullName)
						.GetMethod(nameof(Play), BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { test.Method.Name });
				}
				catch (TargetInvocationException e)
				{
					while (e.InnerException is TargetInvocationException)
						e = (TargetInvocationException)e.InnerException;
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		class FreshGame : AssemblyLoadContext
		{
			static readonly string[] Fresh = { "Assembly-CSharp", "Stubs", "SnakeCommon", "Player", "Snake.Tests" };

			public FreshGame() : base(true) { }

			protected override Assembly Load(AssemblyName name)
			{
				return Array.IndexOf(Fresh, name.Name) < 0 ? null : LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
			}
		}

		static void Send(EventCode code, int actor, params object[] content)
		{
			var e = new EventData { Code = (byte)code };
			e.Parameters[ParameterCode.ActorNr] = actor;
			e.Parameters[ParameterCode.CustomEventContent] = content;
			client.OnEvent(e);
		}

		// A region server that does not answer reports no time (the cloud path then does not pick it), not 0.
		[Fact]
		public void APingThatFailsAtOnceReportsNoTime()
		{
			EngineHost.Reset();
			Pinger pinger = Pinger.Create();
			pinger.Ping("nowhere.example:5055");
			Assert.True(pinger.isDone);
			Assert.Equal(int.MaxValue, pinger.time);
		}

		[Fact]
		public void RoomPropertiesGiveTheScoringAndSpeedTables() { InFreshGame(RoomPropertiesGiveTheScoringAndSpeedTablesBody); }

		static void RoomPropertiesGiveTheScoringAndSpeedTablesBody()
		{
			// server-settings.json: scmp [0,1, 8,2, 15,3, 30,5] ascending, sspdm [40,3, 20,3.5, 0,4] descending
			Assert.Equal(1, client.GetScoringMultiplier(7));
			Assert.Equal(2, client.GetScoringMultiplier(8));
			Assert.Equal(3, client.GetScoringMultiplier(29));
			Assert.Equal(5, client.GetScoringMultiplier(300));
			Assert.Equal(4f, client.GetBaseSnakeSpeed(3));
			Assert.Equal(3.5f, client.GetBaseSnakeSpeed(20));
			Assert.Equal(3f, client.GetBaseSnakeSpeed(41));
		}

		[Fact]
		public void EventCacheDropsOlderTicksAndKeepsOneEventPerTickAndType() { InFreshGame(EventCacheDropsOlderTicksAndKeepsOneEventPerTickAndTypeBody); }

		static void EventCacheDropsOlderTicksAndKeepsOneEventPerTickAndTypeBody()
		{
			int tick = local.MaxMoveTick + 5;
			Send(EventCode.SnakeScore, local.ID, tick, 42);
			Send(EventCode.SnakeScore, local.ID, tick, 43);
			Send(EventCode.SnakePickupCoin, local.ID, tick - 1, 7);
			Assert.Equal(42, local.GetEventData(tick, (byte)EventCode.SnakeScore)[1]);
			Assert.False(local.HasEventData(tick - 1, (byte)EventCode.SnakePickupCoin));

			// for the local snake a newer tick replaces what was cached
			Send(EventCode.SnakeScore, local.ID, tick + 1, 44);
			Assert.False(local.HasEventData(tick, (byte)EventCode.SnakeScore));
			Assert.True(local.HasEventData(tick + 1, (byte)EventCode.SnakeScore));
		}

		[Fact]
		public void SpawnFoodSnapshotPlacesFoodAndRemovesWhatItNoLongerHolds() { InFreshGame(SpawnFoodSnapshotPlacesFoodAndRemovesWhatItNoLongerHoldsBody); }

		static void SpawnFoodSnapshotPlacesFoodAndRemovesWhatItNoLongerHoldsBody()
		{
			int tick = local.MaxMoveTick + 1;
			Send(EventCode.SpawnFood, local.ID, tick, new[] { 2, 500, 3 << 16 | 4, 501, 5 << 16 | 6, 1, 502, 7 << 16 | 8 });
			local.ExecEventData(tick, (byte)EventCode.SpawnFood);
			Assert.Equal(new Vector3(3.5f, 0f, 4.5f), Food.GetByID(500).transform.position);
			Assert.Equal(FoodTypes.Gold, Food.GetByID(502).type);

			Send(EventCode.SpawnFood, local.ID, tick + 2, new[] { 1, 501, 5 << 16 | 6, 0 });
			local.ExecEventData(tick + 2, (byte)EventCode.SpawnFood);
			Assert.Null(Food.GetByID(500));
			Assert.Same(Food.GetByID(501), Food.GetByPosition(new Vector3(5.5f, 0f, 6.5f)));
			Assert.Equal(1, Food.numFood);

			// two foods on one tile (a view behind the server's): both are placed, the tile answers the later one
			Send(EventCode.SpawnFood, local.ID, tick + 4, new[] { 2, 503, 9 << 16 | 9, 504, 9 << 16 | 9, 0 });
			local.ExecEventData(tick + 4, (byte)EventCode.SpawnFood);
			Assert.Equal(2, Food.numFood);
			Assert.Same(Food.GetByID(504), Food.GetByPosition(new Vector3(9.5f, 0f, 9.5f)));
		}

		[Fact]
		public void SpawnWithBodyTurnsLaysTheSegmentsByTheBits() { InFreshGame(SpawnWithBodyTurnsLaysTheSegmentsByTheBitsBody); }

		static void SpawnWithBodyTurnsLaysTheSegmentsByTheBitsBody()
		{
			// head at tile (10,10) going up (+z), length 5; turns at segments 2 (bit 1: right) and 4 (bit 0: left)
			Send(EventCode.SpawnPlayer, 77, local.MaxMoveTick, "Other", (byte)1, 1, 101, 201, 5, 4f, (byte)0, 10.5f, 10.5f,
				(byte)2, new byte[] { 2, 4, 0b01 });
			SnakePlayer other = PlayerManager.GetPlayerByActorID(77);
			var expected = new[] { new Vector3(10.5f, 0f, 10.5f), new Vector3(10.5f, 0f, 9.5f), new Vector3(9.5f, 0f, 9.5f),
				new Vector3(8.5f, 0f, 9.5f), new Vector3(8.5f, 0f, 8.5f) };
			SnakeSegment segment = other.snakeHead;
			foreach (Vector3 position in expected)
			{
				Assert.Equal(position.x, segment.Position.x);
				Assert.Equal(position.z, segment.Position.z);
				segment = segment.Next;
			}
			Assert.Null(segment);

			// an effect's straight runs up to (not into) the fourth segment: the two before it, then it stops
			var runs = new System.Collections.Generic.List<SnakeSegment[]>();
			SnakeSegment fourth = other.snakeHead.Next.Next.Next;
			new GameObject("Effect").AddComponent<Ralradex.Snake.Effect.StretchObjectAlongSegments>()
				.EnumerateStraightSegments(other.snakeHead, fourth, (start, end) => runs.Add(new[] { start, end }));
			Assert.Equal(2, runs.Count);
			Assert.Same(other.snakeHead.Next, runs[0][1]);
			Assert.Same(fourth.Prev, runs[1][1]);
		}

		[Fact]
		public void ACachedSnakeSpawnedAgainIsStillFollowed() { InFreshGame(ACachedSnakeSpawnedAgainIsStillFollowedBody); }

		static void ACachedSnakeSpawnedAgainIsStillFollowedBody()
		{
			Send(EventCode.SpawnPlayer, 77, local.MaxMoveTick, "Other", (byte)1, 1, 101, 201, 5, 4f, (byte)0, 10.5f, 10.5f, (byte)0, new byte[0]);
			SnakePlayer other = PlayerManager.GetPlayerByActorID(77);
			EngineHost.Wait(2.5f);    // no word of it for 2 s: put aside in the cache
			Assert.Equal(1, PlayerManager.numCachedPlayers);
			Send(EventCode.SpawnPlayer, 77, local.MaxMoveTick, "Other", (byte)1, 1, 101, 201, 5, 4f, (byte)0, 10.5f, 10.5f, (byte)0, new byte[0]);
			Assert.Same(other, PlayerManager.GetPlayerByActorID(77));
			Assert.Equal(0, PlayerManager.numCachedPlayers);

			// when it leaves, the game lets go of what was kept for it
			int tick = local.MaxMoveTick + 50;
			Send(EventCode.SnakeScore, 77, tick, 9);
			ClientPlayer otherClient = NetworkManager.GetOrCreateRemotePlayer(77, "Other");
			Assert.True(otherClient.HasEventData(tick, (byte)EventCode.SnakeScore));
			var leave = new EventData { Code = 254 };
			leave.Parameters[ParameterCode.ActorNr] = 77;
			client.OnEvent(leave);
			EngineHost.Wait(0.5f);
			Assert.False(otherClient.HasEventData(tick, (byte)EventCode.SnakeScore));
		}

		[Fact]
		public void AHalfTurnIsRefusedAQuarterTurnTaken() { InFreshGame(AHalfTurnIsRefusedAQuarterTurnTakenBody); }

		static void AHalfTurnIsRefusedAQuarterTurnTakenBody()
		{
			SnakePlayer snake = PlayerManager.localPlayer;
			Assert.Equal(1f, snake.moveDirection.z);    // spawned going up
			EngineHost.Execute("key DownArrow");
			EngineHost.Wait(0.5f);
			Assert.Equal(1f, snake.moveDirection.z);
			EngineHost.Execute("key RightArrow");
			EngineHost.Wait(0.5f);
			Assert.Equal(1f, snake.moveDirection.x);
		}
	}

	// The cache of snakes out of the sync area (PlayerManager): a fixed number, the oldest leaves first.
	public class FixedCacheTests
	{
		[Fact]
		public void FixedCacheEvictsTheOldestUnlessRefreshedOrHeld()
		{
			var removed = new System.Collections.Generic.List<string>();
			var cache = new FixedCache<int, string>(3) { OnItemRemoved = removed.Add };
			cache.AddItem(1, "a");
			cache.AddItem(2, "b");
			cache.AddItem(1, "a");      // 1 is the newest again
			cache.AddItem(3, "c");      // full: all three kept
			Assert.Empty(removed);
			cache.AddItem(4, "d");      // one over: the oldest, 2, goes
			Assert.Equal(new[] { "b" }, removed);
			Assert.True(cache.Contains(1));

			cache.OnAllowRemoval = value => value != "a";
			cache.AddItem(5, "e");      // the oldest, 1, is held
			Assert.Equal(4, cache.Count);
			Assert.Equal("a", cache.GetItem(1));
			Assert.False(cache.Contains(1));
		}

		// Clear reports each item once and empties the cache, though the callback leaves the cache alone.
		[Fact]
		public void FixedCacheClearReportsEachItemAndEmpties()
		{
			var removed = new System.Collections.Generic.List<string>();
			var cache = new FixedCache<int, string>(3) { OnItemRemoved = removed.Add };
			cache.AddItem(1, "a");
			cache.AddItem(2, "b");
			Assert.True(System.Threading.Tasks.Task.Run(() => cache.Clear()).Wait(5000), "Clear did not return");
			Assert.Equal(new[] { "b", "a" }, removed);
			Assert.Equal(0, cache.Count);
		}
	}
}
