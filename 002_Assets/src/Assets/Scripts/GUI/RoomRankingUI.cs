/*
 * Keeps four ranking rows. Three are for other players reported by NetworkManager, and the last
 * one created is reserved for the local player. An update fills the row holding that actor, else a
 * row from the unused pool, else the row updated least recently. The rows are then re-sorted by
 * score, and the local row is placed by its server rank. The panel shows when the local player
 * spawns, hides on game over, and can slide partly off screen through OnToggleMinimize.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class RoomRankingUI : MonoBehaviour {
	public GameObject RankEntryPrefab;
	public RectTransform EntriesContainer;

	/// <summary>
	/// Rows not yet holding a real actor; the local row is never in it.
	/// </summary>
	List<RoomRankingEntry> unusedEntries;
	/// <summary>
	/// The display order, which includes the local row; its order is rebuilt by every sort.
	/// </summary>
	List<RoomRankingEntry> visibleRankEntries;
	RoomRankingEntry localRankEntry;

	RectTransform rectTansf;
	float MaximizedX;
	/// <summary>
	/// The minimized position shifts the panel right by the container width.
	/// </summary>
	float MinimizedX;

	List<RoomRankingEntry> helperEntryList = new List<RoomRankingEntry>();

	const int NumRanks = 4;
	const string UnknownName = "------";

	public static event Action<int> OnHighScorerUpdated;
	static readonly Color LocalRankingColor = new Color32(255, 238, 54, 255);

    public void OnToggleMinimize() {
        // Killing the running tween first stops repeated taps from stacking slides; any x past
        // MaximizedX slides back in over 0.7 seconds.
        rectTansf.DOKill();
        rectTansf.DOAnchorPosX((rectTansf.anchoredPosition.x > MaximizedX) ? MaximizedX : MinimizedX, 0.7f)
                 .SetEase(Ease.OutQuad);
    }

	void Start()
	{
		rectTansf = GetComponent<RectTransform>();
		MaximizedX = rectTansf.anchoredPosition.x;
		MinimizedX = rectTansf.anchoredPosition.x + EntriesContainer.sizeDelta.x;

		unusedEntries = new List<RoomRankingEntry>();
		visibleRankEntries = new List<RoomRankingEntry>();

		for(int i = 0; i < NumRanks; ++i)
		{
			var newEntryObj = Instantiate(RankEntryPrefab);
			var newEntry = newEntryObj.GetComponent<RoomRankingEntry>();
			newEntry.transform.SetParent(EntriesContainer, false);
			visibleRankEntries.Add(newEntry);

			if(i < (NumRanks - 1))
			{
				unusedEntries.Add(newEntry);
			}
			else
			{
				localRankEntry = newEntry;
				localRankEntry.Name.color = LocalRankingColor;
				localRankEntry.Rank.color = LocalRankingColor;
				localRankEntry.Score.color = LocalRankingColor;
			}
		}
		// A local player that spawned before this Start would miss the spawn event, so it is
		// handled here.
		if(PlayerManager.localPlayer != null)
		{
			OnPlayerSpawned(PlayerManager.localPlayer);
		}

		NetworkManager.OnRoomRankingUpdate += OnRoomRankingUpdate;
		SnakePlayer.OnPlayerSpawned += OnPlayerSpawned;
	}

	void OnDestroy()
	{
		NetworkManager.OnRoomRankingUpdate -= OnRoomRankingUpdate;
		SnakePlayer.OnPlayerSpawned -= OnPlayerSpawned;
	}

	void OnRoomRankingUpdate(int actorID, string nickname, int score)
	{
		RoomRankingEntry entry;
		int index = IndexOfRankingEntryId(actorID);
		if(index != -1)
		{
			entry = visibleRankEntries[index];
		}
		else if(unusedEntries.Count > 0)
		{
			entry = unusedEntries[unusedEntries.Count - 1];
			unusedEntries.RemoveAt(unusedEntries.Count - 1);
		}
		else
		{
			entry = GetOldestEntry();
		}
		entry.SetDetails(actorID, nickname, score);

		// The local row is refreshed before sorting because the sort places it by its rank.
		if(PlayerManager.localPlayer != null)
		{
			UpdateLocalRanking(PlayerManager.localPlayer);
		}
		UpdateRankingOrders();
	}

	int IndexOfRankingEntryId(int id)
	{
		for(int i = 0; i < visibleRankEntries.Count; ++i)
		{
			if(visibleRankEntries[i].actorId == id)
				return i;
		}

		return -1;
	}

	void UpdateRankingOrders()
	{
		helperEntryList.Clear();
		foreach(var entry in visibleRankEntries)
		{
			// An unranked local row is appended at the end for now; other rows inserted later will
			// go in front of it.
			if(entry == localRankEntry && localRankEntry.rank == -1)
			{
				helperEntryList.Add(entry);
				continue;
			}

			int i;
			for(i = 0; i < helperEntryList.Count; ++i)
			{
				if(entry == localRankEntry)
				{
					// The local row goes to index rank - 1, or to the end if fewer rows are placed
					// so far; rank 2 means index 1.
					if(entry.rank - 1 <= i)
					{
						break;
					}
				}
				else if(helperEntryList[i] == localRankEntry)
				{
					if(localRankEntry.rank == -1)
					{
						break;
					}
					// A row meeting the ranked local row goes in front of it if its previous
					// position number is smaller.
					if(entry.rank < localRankEntry.rank)
					{
						break;
					}
				}
				else if(entry.score > helperEntryList[i].score)
				{
					break;
				}
			}
			helperEntryList.Insert(i, entry);
		}

		visibleRankEntries.Clear();
		visibleRankEntries.AddRange(helperEntryList);

		ValidateRankingList();

		for(int i = 0; i < visibleRankEntries.Count; ++i)
		{
			var entry = visibleRankEntries[i];
			// The local row keeps its server rank; the other rows are numbered by position.
			if(entry != localRankEntry)
				entry.rank = i + 1;
			entry.transform.SetAsLastSibling();
		}

		if(OnHighScorerUpdated != null)
		{
			// Index 0 may still be a placeholder, so the reported id can be 0.
			OnHighScorerUpdated(visibleRankEntries[0].actorId);
		}
	}

	void OnPlayerSpawned(SnakePlayer player)
	{
		if(player.isLocal)
		{
			player.OnScoreChanged += OnUpdateLocalRanking;
			player.OnPlayerDestroyed += OnLocalPlayerDestroyed;
			player.OnPlayerGameOver += OnPlayerGameOver;

			gameObject.SetActive(true);
			localRankEntry.gameObject.SetActive(true);
			// Rows are blanked to placeholders numbered 1 to 4, and the three other rows go back
			// to the pool.
			ResetEntries();

			OnUpdateLocalRanking(player);
		}
	}

	void UpdateLocalRanking(SnakePlayer player)
	{
		localRankEntry.SetDetails(player.ownerID, player.nameText.text, player.score);
		// roomRanking counts from 0, so 0 shows as rank 1; -1 means unknown and is kept as it is.
		localRankEntry.rank = player.roomRanking == -1 ? player.roomRanking : player.roomRanking + 1;
	}

	void OnUpdateLocalRanking(SnakePlayer player)
	{
		UpdateLocalRanking(player);
		UpdateRankingOrders();
	}

	RoomRankingEntry GetOldestEntry()
	{
		RoomRankingEntry entry = null;
		float lastActiveTime = float.MaxValue;

		RoomRankingEntry oldestEntry = null;

		// Ties on update time go to the row lowest on screen, because the scan runs upward and
		// only a strictly older row replaces the current pick.
		for(int i = visibleRankEntries.Count - 1; i >= 0; i--)
		{
			entry = visibleRankEntries[i];
			if(entry != localRankEntry && entry.updateTime < lastActiveTime)
			{
				oldestEntry = entry;
				lastActiveTime = entry.updateTime;
			}
		}

		return oldestEntry;
	}

	void OnLocalPlayerDestroyed(SnakePlayer player) {
		player.OnScoreChanged -= OnUpdateLocalRanking;
		player.OnPlayerDestroyed -= OnLocalPlayerDestroyed;
		player.OnPlayerGameOver -= OnPlayerGameOver;
	}

	void ResetEntries(){
		unusedEntries.Clear();
		for(int i = 0; i < visibleRankEntries.Count; ++i)
		{
			var entry = visibleRankEntries[i];
			if(entry != null){
				entry.SetDetails(0, UnknownName, -1);
				entry.rank = i + 1;
				if(entry != localRankEntry)
					unusedEntries.Add(entry);
			}
		}
	}

	void OnPlayerGameOver(SnakePlayer player)
	{
		OnLocalPlayerDestroyed(player);
		gameObject.SetActive(false);
	}

	void ValidateRankingList()
	{
		var localIndex = visibleRankEntries.IndexOf(localRankEntry);

		// A local row already on the last line needs no filler rows.
		if(localIndex >= NumRanks - 1)
			return;

		// For local rank 3 at index 0, the offset is 2: the two oldest other rows are blanked with
		// ranks 2 and 1 and pooled, then the sort runs again so those fillers sit above the local
		// row.
		var offset = localRankEntry.rank - 1 - localIndex;
		if ( offset > 0 )
		{
			for(int i = offset; i > 0; --i){
				var entry = GetOldestEntry();
				entry.SetDetails(0, UnknownName, -1);
				entry.rank = i;
				if (!unusedEntries.Contains(entry))
					unusedEntries.Add(entry);
			}
			UpdateRankingOrders();
		}
	}
}
