/// <summary>
/// Rows of the game stats panel, in the order they are shown
/// </summary>
public enum GameStatsEntries {
	Rank,
	Length,
	TotalFood,
	TotalCoins,
	PlayDuration,
	TurboDuration,
	KillList,
	Count
}
