/// <summary>
/// Names the analytics events as string constants, each value being its constant's name in lower
/// case, so every caller shares one spelling of each event. All of them except HERO_UNLOCKED are
/// complete event names; HERO_UNLOCKED is only the start of one.
/// </summary>
public static class AnalyticsKeys
{
    public const string TUTORIAL_START = "tutorial_start";
    public const string TUTORIAL_FINISH = "tutorial_finish";
    public const string GAME_START = "game_start";
    public const string GAME_OVER = "game_over";
    public const string SHOP_CLICK = "shop_click";
    public const string SHOP_UPGRADE_CLICK = "shop_upgrade_click";
    public const string UPGRADE_CLICK = "upgrade_click";
    public const string UPGRADE_REMOVE_ADS_CLICK = "upgrade_remove_ads_click";
    public const string UPGRADE_UNLOCK_HEROES_CLICK = "upgrade_unlock_heroes_click";
    public const string UPGRADE_UNLOCK_HEROES_REMOVE_ADS_CLICK = "upgrade_unlock_heroes_remove_ads_click";
    public const string RESTORE_PURCHASES_CLICK = "restore_purchases_click";
    public const string REWARD_VIDEO_CLICK = "reward_video_click";
    public const string LEADERBOARD_OPEN = "leaderboard_open";
    public const string SHARE = "share";
    /// <summary>A prefix: the character's iapPostfix follows.</summary>
    public const string HERO_UNLOCKED = "hero_unlocked_";
}
