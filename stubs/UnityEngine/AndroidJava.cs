// Stand-in for Unity's AndroidJavaClass/AndroidJavaObject (Java bridge): there is no Java VM here; calls are printed and answer the default value.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		private readonly string mName;

		public AndroidJavaObject(string className) { mName = className; }

		public T GetStatic<T>(string fieldName)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(mName + "." + fieldName);
			return default(T);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			Debug.Log("AndroidJava: " + mName + "." + methodName + "(" + string.Join(", ", args) + ") (no Java VM here)");
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
