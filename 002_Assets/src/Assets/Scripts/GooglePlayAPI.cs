using System;

// Google Play games services calls that need the signed-in player (server auth code for account linking).
public class GooglePlayAPI
{
    private static GooglePlayAPI mInstance;

    public static GooglePlayAPI instance
    {
        get
        {
            if (mInstance == null)
                mInstance = new GooglePlayAPI();
            return mInstance;
        }
    }

    public void GetServerAuthCode(Action<string> onResult)
    {
        GooglePlayConnection.Instance.GetServerAuthCode(onResult);
    }
}
