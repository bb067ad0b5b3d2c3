using System.Collections.Generic;

public static class DictionaryUtil
{
    // The value under key when it is a T, else default(T).
    public static T TryGetValue<T>(Dictionary<string, object> dict, string key)
    {
        object value;
        if (dict != null && dict.TryGetValue(key, out value) && value is T)
        {
            return (T)value;
        }
        return default(T);
    }
}
