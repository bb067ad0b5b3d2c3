using UnityEngine;

namespace Ralradex.Snake.Effect
{
	// Sits on a skin part prefab; holds the effects that skin plays instead of the default ones.
	public class SkinCustomization : MonoBehaviour
	{
		[System.Serializable]
		public class EffectEntry
		{
			public SnakeEffectEvent Event;
			public BaseSnakeEffect Effect;
		}

		public EffectEntry[] Effects = new EffectEntry[0];

		public BaseSnakeEffect GetEffect(SnakeEffectEvent effectEvent)
		{
			if (Effects == null)
				return null;

			foreach (EffectEntry entry in Effects)
			{
				if (entry != null && entry.Event == effectEvent)
					return entry.Effect;
			}

			return null;
		}
	}
}
