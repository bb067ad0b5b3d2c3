// Stand-in for Stan's Assets iOS Native (locale, URL check result, share, Game Center signature): plain data, share printed.
using System;
using UnityEngine;

public class ISN_Locale
{
	public string CountryCode { get; private set; }
}

public class ISN_CheckUrlResult
{
	public bool IsSucceeded { get; private set; }
}

public static class IOSSharedApplication
{
	public static event Action<ISN_CheckUrlResult> OnUrlCheckResultAction;
}

public class IOSSocialManager : SA.Pattern.Singleton<IOSSocialManager>
{
	public void ShareMedia(string text, Texture2D texture)
	{
		Debug.Log("IOSNative: share: \"" + text + "\"" + (texture != null ? " with a " + texture.width + "x" + texture.height + " image" : ""));
	}
}

public class GK_PlayerSignatureResult
{
	public bool IsSucceeded { get; private set; }
	public string PublicKeyUrl { get; private set; }
	public long Timestamp { get; private set; }
	public byte[] Signature { get; private set; }
	public byte[] Salt { get; private set; }
}
