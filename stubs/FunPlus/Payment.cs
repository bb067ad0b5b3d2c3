// Stand-in for the FunPlus payment SDK (FunPlus.Payment): no payment server here, so every receipt check is refused.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FunPlus.Payment
{
	public enum PaymentEnvironment { Sandbox, Production }
	public enum PaymentChannel { AppStore, PlayStore }

	public static class FunPlusPaymentClient
	{
		public static void SendData(PaymentEnvironment environment, PaymentChannel channel, Dictionary<string, string> data,
			Action onSuccess, Action<string> onFailure)
		{
			Debug.Log("FunPlusPayment: receipt check asked (" + environment + ", " + channel + ", " +
				string.Join(", ", data.Select(p => p.Key + "=" + p.Value)) + "): refused, no payment server here");
			onFailure("no payment server");
		}
	}
}
