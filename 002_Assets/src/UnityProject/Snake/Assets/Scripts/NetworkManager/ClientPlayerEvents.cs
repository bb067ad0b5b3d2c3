using Ralradex.Snake;

public delegate void PlayerDiesEvent(SnakeDeathCause cause, ClientPlayer killer, string killerId, int gold);
public delegate void KillPlayerEvent(ClientPlayer killVictim, int newScore, int newLength);
public delegate void SnakeEatsFoodEvent(ClientPlayer player, int foodID);
public delegate void SnakePickupCoinEvent(ClientPlayer player, int coinID);
public delegate void ScorerChangeEvent(ClientPlayer player, int score);
