using System.Collections.Generic;

public delegate void LeaderboardWeeksResult(List<LeaderboardWeek> weeks);

public delegate void LeaderboardRankingsResult(List<LeaderboardRanking> rankings);
