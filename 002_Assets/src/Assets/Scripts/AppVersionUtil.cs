using UnityEngine;

public static class AppVersionUtil
{
    // The app version with the web server's version key, e.g. "1.0 (taptap_10_17)".
    public static string VersionComplete
    {
        get
        {
            return Application.version + " (" + HostingServer.VersionKey + ")";
        }
    }
}
