/// <summary>
/// Properties of the "game_end" BI event.
/// </summary>
public static class GameEndEventProperties
{
	// The ID is the set of offered opportunities as bits: 0 none, 1 free gift, 2 video, 4 slot machine, and their sums.
	public static int GetGameOverOpportunityID (GameOverOpportunities opportunities)
	{
		return (int)opportunities;
	}
}
