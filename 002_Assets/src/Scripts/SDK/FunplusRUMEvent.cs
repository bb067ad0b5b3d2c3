using System.Collections.Generic;
using FunPlus;

/// <summary>
/// FunPlus RUM (network timing) events, one per service key, filled while a request runs and sent through the FunPlus SDK.
/// </summary>
public class FunplusRUMEvent
{
	private static FunplusRUMEvent _instance;
	public static FunplusRUMEvent Instance
	{
		get
		{
			if (_instance == null) {
				_instance = new FunplusRUMEvent ();
			}
			return _instance;
		}
	}

	private Dictionary<string, Dictionary<string, object>> _events = new Dictionary<string, Dictionary<string, object>> ();

	public void Clear (string key)
	{
		_events.Remove (key);
	}

	public void AddProperty (string key, string name, object value)
	{
		Dictionary<string, object> properties;
		if (!_events.TryGetValue (key, out properties)) {
			properties = new Dictionary<string, object> ();
			_events [key] = properties;
		}
		properties [name] = value;
	}

	public void Send (string key)
	{
		Dictionary<string, object> properties;
		if (_events.TryGetValue (key, out properties)) {
			_events.Remove (key);
			FunPlusSDK.GetFunPlusRUM ().TraceCustom (key, properties);
		}
	}
}
