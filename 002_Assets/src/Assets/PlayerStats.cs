/*
 * Player name, length and score, compared by length only, with null ordered before any instance.
 */
using System;

public class PlayerStats : IComparable<PlayerStats>
{
	public string Name;
	public int Length;
	public int Score;

	public int CompareTo(PlayerStats other)
	{
		if (other == null)
        {
			return 1;
        }

		return Length.CompareTo(other.Length);
	}
}
