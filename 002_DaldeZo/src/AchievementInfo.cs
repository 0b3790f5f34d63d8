/// <summary>
/// Plain data pair holding a string key and an integer value.
/// </summary>
public class AchievementInfo
{
    public string key;
    public int value;
}
