public static class AppStoreUtil
{
    private const string PlayStoreUrl = "https://play.google.com/store/apps/details?id=";

    public static string GetPlayStoreUrl(string bundleId)
    {
        return PlayStoreUrl + bundleId;
    }
}
