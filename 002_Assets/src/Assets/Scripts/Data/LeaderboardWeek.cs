/*
 * Describes one past leaderboard week: its start and end days, winner name and id. GetDatesString
 * formats the span with localized month names.
 */
using System;

public class LeaderboardWeek
{
	public DateTime Start;
    public DateTime End;
    public string Winner;
    public long WeeklyId;
    public string GetDatesString()
    {
        return string.Format(LocaleManager.instance.GetString(StringKeys.RANKINGS_PERIOD),
            LocaleManager.instance.GetStringLiteralKey("MONTH"+Start.Month), Start.Day,
            LocaleManager.instance.GetStringLiteralKey("MONTH"+End.Month), End.Day);
    }
}
