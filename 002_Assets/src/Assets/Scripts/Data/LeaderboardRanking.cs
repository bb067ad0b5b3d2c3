/// <summary>
/// One leaderboard row: player id, name, score and rank position.
/// </summary>
public class LeaderboardRanking
{
	public string UserId;
    public string Name;
    public int Score;
    public int Ranking;
}
