// Stand-in for Stan's Assets' SA.Pattern.Singleton (plug-in base class): one lazily created instance per type.
namespace SA.Pattern
{
	public abstract class Singleton<T> where T : Singleton<T>, new()
	{
		private static T sInstance;

		public static T Instance
		{
			get
			{
				if (sInstance == null)
					sInstance = new T();
				return sInstance;
			}
		}
	}
}
