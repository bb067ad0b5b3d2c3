using System;

/// <summary>
/// What the game over screen offers the player.
/// </summary>
[Flags]
public enum GameOverOpportunities
{
	FreeGift = 1,
	RewardedVideoAd = 2,
	SlotMachine = 4
}
