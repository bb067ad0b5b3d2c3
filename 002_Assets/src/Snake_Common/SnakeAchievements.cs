// The game's achievements on the social gaming platform.
public enum SnakeAchievements
{
    SkinCollector
}
