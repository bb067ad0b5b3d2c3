/*
 * Tints the snake's two materials while also spawning the per-segment objects of the base class.
 * Begin records the snake and sets the colors before the base Begin. End runs the base cleanup,
 * then kills the material tweens and restores white for the base material, the player's color for
 * the color material, and the plain shaders for both.
 */
using UnityEngine;
using DG.Tweening;

namespace Ralradex.Snake.Effect {
    public class TintAndObjectPerSegment : ObjectPerSegment
	{
		public Color Color = Color.white;
		public bool AnimateColor;
		[Tooltip("Set repeat to -1 for infinite loop")]
		public int RepeatCount;

		private SnakePlayer snake = null;

		public override void Begin(SnakePlayer _snake, SnakeSegment owner, SnakeSegment startSegment, SnakeSegment endSegment)
		{
			snake = _snake;
			SetColors();

			base.Begin(snake, owner, startSegment, endSegment);
		}

		public override void End()
		{
			base.End();

			if (snake != null)
			{
				if (snake.BaseMaterial != null)
				{
					DOTween.Kill(snake.BaseMaterial, false);
					snake.BaseMaterial.color = Color.white;
					snake.BaseMaterial.shader = VisualEffects.instance.baseSnakeShader;
				}

				if (snake.ColorMaterial != null)
				{
					DOTween.Kill(snake.ColorMaterial, false);
					snake.ColorMaterial.color = GameManager.GetPlayerColor(snake.PlayerColor);
					snake.ColorMaterial.shader = VisualEffects.instance.snakeColorShader;
				}

				snake = null;
			}
		}

		public override void CopyFrom(BaseSnakeEffect source)
		{
			base.CopyFrom(source);

			TintAndObjectPerSegment so = (TintAndObjectPerSegment)source;
			Color = so.Color;
			AnimateColor = so.AnimateColor;
			RepeatCount = so.RepeatCount;
		}

		/// <summary>
		/// Without animation, the color is set once. With animation, the base material is reset to
		/// white and yoyos to Color every 0.3 seconds, while the color material tweens from
		/// whatever color it already has. A material that is already tweening is left alone, so
		/// repeated Begin calls don't stack tweens.
		/// </summary>
		private void SetColors()
		{
			if (snake.BaseMaterial != null)
			{
				snake.BaseMaterial.shader = VisualEffects.instance.baseSnakeShaderTinted;

				if (!AnimateColor)
					snake.BaseMaterial.color = Color;
				else if (!DOTween.IsTweening(snake.BaseMaterial))
				{
					snake.BaseMaterial.color = Color.white;
					snake.BaseMaterial.DOColor(Color, "_Color", 0.3f).SetLoops(RepeatCount, LoopType.Yoyo);
				}
			}

			if (snake.ColorMaterial != null)
			{
				// The color material keeps the untinted shader; only its color changes.
				snake.ColorMaterial.shader = VisualEffects.instance.snakeColorShader;

				if (!AnimateColor)
					snake.ColorMaterial.color = Color;
				else if (!DOTween.IsTweening(snake.ColorMaterial))
					snake.ColorMaterial.DOColor(Color, "_Color", 0.3f).SetLoops(RepeatCount, LoopType.Yoyo);
			}
		}
	}
}
