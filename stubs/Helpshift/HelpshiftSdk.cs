// Stand-in for the Helpshift support SDK (Helpshift): the FAQ and the conversation are printed instead of shown.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static HelpshiftSdk sInstance;

		private string mUser;
		private string mLanguage;
		private Dictionary<string, object> mMetaData = new Dictionary<string, object>();

		public static HelpshiftSdk getInstance()
		{
			if (sInstance == null)
				sInstance = new HelpshiftSdk();
			return sInstance;
		}

		public void install()
		{
			Debug.Log("Helpshift: installed");
		}

		public void login(string identifier, string name, string email)
		{
			mUser = identifier;
			Debug.Log("Helpshift: login " + identifier);
		}

		public void setSDKLanguage(string language)
		{
			mLanguage = language;
		}

		public void updateMetaData(Dictionary<string, object> metaData)
		{
			mMetaData = metaData;
		}

		public void showFAQs()
		{
			Debug.Log("Helpshift: FAQ shown" + Describe());
		}

		public void showConversation()
		{
			Debug.Log("Helpshift: conversation opened" + Describe());
		}

		public void onApplicationQuit()
		{
		}

		private string Describe()
		{
			object tags;
			mMetaData.TryGetValue("hs-tags", out tags);
			return " (user " + mUser + ", language " + mLanguage + ", tags " +
				(tags is string[] ? string.Join("/", (string[])tags) : "none") + ")";
		}
	}
}
