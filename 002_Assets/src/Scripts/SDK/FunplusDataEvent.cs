using System;
using System.Collections.Generic;
using FunPlus;

/// <summary>
/// A FunPlus data (BI) event: a name with dimension and measure properties, sent through the FunPlus SDK.
/// </summary>
public class FunplusDataEvent
{
	private static readonly DateTime UnixEpoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private string _name;
	private Dictionary<string, object> _properties = new Dictionary<string, object> ();

	public static long GetUnixTimestamp (DateTime time)
	{
		return (long)(time.ToUniversalTime () - UnixEpoch).TotalMilliseconds;
	}

	public void Clear ()
	{
		_name = null;
		_properties.Clear ();
	}

	public void SetName (string name)
	{
		_name = name;
	}

	public void AddDimensionsProperty (string key, string value)
	{
		_properties [key] = value;
	}

	public void AddMeasuresProperty (string key, int value)
	{
		_properties [key] = value;
	}

	public void Send ()
	{
		FunPlusSDK.GetFunPlusData ().TraceCustom (_name, new Dictionary<string, object> (_properties));
	}
}
