// Stand-in for the FunPlus core SDK (FunPlus: install, device/FPID ids, data and RUM tracing): events are printed, nothing is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FunPlus
{
	public static class FunPlusSDK
	{
		private static readonly FunPlusData sData = new FunPlusData();
		private static readonly FunPlusRUM sRUM = new FunPlusRUM();
		private static readonly FunPlusID sID = new FunPlusID();

		public static void Install()
		{
			Debug.Log("FunPlusSDK: installed");
		}

		public static FunPlusData GetFunPlusData() { return sData; }
		public static FunPlusRUM GetFunPlusRUM() { return sRUM; }
		public static FunPlusID GetFunPlusID() { return sID; }

		internal static string Format(IDictionary<string, object> properties)
		{
			return "{" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
		}
	}

	public class FunPlusID
	{
		private readonly string mGuid = Guid.NewGuid().ToString();
		private string mFpid;

		public string GetGuid() { return mGuid; }

		public void SetExternalFPID(string fpid, bool isNew)
		{
			mFpid = fpid;
			Debug.Log("FunPlusID: FPID " + fpid + (isNew ? " (new user)" : ""));
		}
	}

	public class FunPlusData
	{
		private readonly Dictionary<string, object> extraProperties = new Dictionary<string, object>();

		public void SetExtraProperty(string key, string value)
		{
			extraProperties[key] = value;
			Debug.Log("FunPlusData: extra property " + key + "=" + value);
		}

		public void TraceCustom(string eventName, IDictionary<string, object> properties)
		{
			Debug.Log("FunPlusData: " + eventName + " " + FunPlusSDK.Format(properties));
		}

		public void TracePayment(double amount, string currency, string productId, string productName, string productType,
			string transactionId, string paymentProcessor, string item, string itemType)
		{
			Debug.Log(string.Format("FunPlusData: payment {0} {1} product {2} ({3}, {4}) transaction {5} via {6} item '{7}' type '{8}'",
				amount, currency, productId, productName, productType, transactionId, paymentProcessor, item, itemType));
		}
	}

	public class FunPlusRUM
	{
		private readonly Dictionary<string, object> extraProperties = new Dictionary<string, object>();

		public void SetExtraProperty(string key, string value)
		{
			extraProperties[key] = value;
			Debug.Log("FunPlusRUM: extra property " + key + "=" + value);
		}

		public void TraceCustom(string eventName, IDictionary<string, object> properties)
		{
			Debug.Log("FunPlusRUM: " + eventName + " " + FunPlusSDK.Format(properties));
		}
	}
}
