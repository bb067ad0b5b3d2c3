/*
 * Tracks the visual effects running on one snake, at most one per SnakeEffectEvent. Begin resolves
 * the effect from an override copy, the segment's customization, or a default turbo glow,
 * registers it, plays its sound when it wasn't already active, and starts it. An effect leaves the
 * table through its OnEnd callback, and segment added or destroyed notices go to every registered
 * effect. Initialize must run first, because Begin and the default glow use owner.
 */
using UnityEngine;
using System.Collections.Generic;
using Ralradex.Snake.Effect;

namespace Ralradex.Snake.Effect
{
	public class SnakeEffectManager
	{
		private SnakePlayer owner;

		private FullSnakeGlow defaultTurboEffect;

		private Dictionary<SnakeEffectEvent, BaseSnakeEffect> activeEffects = new Dictionary<SnakeEffectEvent, BaseSnakeEffect>();
		
		public void Initialize(SnakePlayer owner)
		{
			this.owner = owner;
		}
		
		/// <summary>
		/// Ends and clears every active effect, then removes the lazily created turbo glow
		/// component. After this, activeEffects is null, so the manager must not be used again.
		/// </summary>
		public void Destroy()
		{
			Clear();
			
			owner = null;

			if(defaultTurboEffect != null)
			{
				GameObject.Destroy(defaultTurboEffect);
				defaultTurboEffect = null;
			}
			
			if(activeEffects != null)
			{
				activeEffects.Clear();
				activeEffects = null;
			}
		}


		public void Clear()
		{
			if(activeEffects != null)
			{
				// Keys are copied because End can raise OnEnd, whose handler removes entries from
				// the dictionary.
				List<SnakeEffectEvent> keys = new List<SnakeEffectEvent>(activeEffects.Keys);
				foreach(SnakeEffectEvent key in keys)
				{
					activeEffects[key].End();
				}

				activeEffects.Clear();
			}
		}
		
		// override parameter can override the resolved effect (optional)
		// use override when an external source has to apply effects (e.g. killer -> killed)
		public void Begin(SnakeEffectEvent eventType, SnakeSegment ownerSegment, SnakeSegment start, SnakeSegment end=null, BaseSnakeEffect overrideEffect=null)
		{
			BaseSnakeEffect effect = null;
			
			if(overrideEffect != null)
			{
				// A fresh component of the override's type is added to this segment's model and
				// filled by CopyFrom, so the victim runs its own instance rather than the
				// killer's.
				effect = (BaseSnakeEffect)ownerSegment.Model.AddComponent(overrideEffect.GetType());
				effect.CopyFrom(overrideEffect);
			}
			else
			{
				// resolve snake effect
				if(ownerSegment.Customization != null)
				{
					effect = ownerSegment.Customization.GetEffect(eventType);
				}
				
				// override event on default
				if(effect == null)
				{
					if(eventType == SnakeEffectEvent.Turbo)
					{
						effect = GetDefaultTurboEffect();
					}
				}
			}
			
			if(effect != null)
			{
				// is just starting?
				if(!activeEffects.ContainsKey(eventType))
				{
					effect.OnEnd += OnEffectEnded;
					activeEffects.Add(eventType, effect);
				}
				
				// The sound plays only when the effect is starting, so beginning a running effect
				// again does not replay it.
				if(!effect.isActive)
				{
					if(effect.SoundEffect != null)
					{
						// play sound
						owner.PlaySound (effect.SoundEffect);
					}
				}
				
				effect.Begin(owner, ownerSegment, start, end);
			}
		}
		
		public void End(SnakeEffectEvent eventType)
		{
			BaseSnakeEffect effect;
			// For an event never registered, effect stays null and nothing happens.
			activeEffects.TryGetValue(eventType, out effect);
			
			if(effect != null)
			{
				effect.End();
			}
		}
		
		public void ApplyEffectToKillVictim(SnakeSegment killerSegment, SnakePlayer victim)
		{
			if(killerSegment.Customization != null)
			{
				BaseSnakeEffect effect = killerSegment.Customization.GetEffect(SnakeEffectEvent.Death);
				// The killer's death effect becomes the override. If it is null, Begin resolves
				// the effect from the victim's head customization instead, and Death has no
				// default.
				victim.EffectManager.Begin(SnakeEffectEvent.Death, victim.snakeHead, victim.snakeHead, null, effect);
			}
		}


		public void OnSegmentDestroyed(SnakeSegment segment)
		{
			foreach(KeyValuePair<SnakeEffectEvent, BaseSnakeEffect> entry in activeEffects)
			{
				entry.Value.OnSegmentDestroyed(segment);
			}
		}

		public void OnSegmentAdded(SnakeSegment segment)
		{
			foreach(KeyValuePair<SnakeEffectEvent, BaseSnakeEffect> entry in activeEffects)
			{
				entry.Value.OnSegmentAdded(segment);
			}
		}
		
		private BaseSnakeEffect GetDefaultTurboEffect()
		{
			// Created once per manager on the owner's object, covering all segments with the
			// owner's turbo sound, then reused.
			if(defaultTurboEffect == null)
			{
				defaultTurboEffect = owner.gameObject.AddComponent<FullSnakeGlow>();
				defaultTurboEffect.Prefab = VisualEffects.instance.defaultTurboEffect;
				defaultTurboEffect.affectedSegments = SnakeEffectType.ALL_SEGMENTS;
				defaultTurboEffect.SoundEffect = owner.TurboSound;
			}
			
			return defaultTurboEffect;
		}
		
		private void OnEffectEnded(BaseSnakeEffect effect)
		{
			effect.OnEnd -= OnEffectEnded;

			foreach(KeyValuePair<SnakeEffectEvent, BaseSnakeEffect> entry in activeEffects)
			{
				if(entry.Value == effect)
				{
					activeEffects.Remove(entry.Key);
					// Stops at the first match, since removing during the foreach makes continuing
					// the loop throw.
					break;
				}
			}
		}
	}
}
