/*
 * Flashes the whole snake while the stretched-object effect runs. Begin swaps both snake materials
 * to additive tinted shaders and loops their _AdditiveColor between black and the turbo flash
 * color, then defers to the base Begin. End runs the base cleanup, kills those tweens, restores
 * the plain shaders and forgets the snake.
 */
using UnityEngine;
using DG.Tweening;

namespace Ralradex.Snake.Effect {
	public class FullSnakeGlow : StretchObjectAlongSegments
	{
		private SnakePlayer snake = null;

		public override void Begin(SnakePlayer _snake, SnakeSegment owner, SnakeSegment _startSegment, SnakeSegment _endSegment)
		{
			snake = _snake;

			// The IsTweening check stops a repeated Begin from stacking another endless yoyo tween
			// on a material that is already animating.
			if (_snake.BaseMaterial != null && !DOTween.IsTweening(_snake.BaseMaterial))
			{
				_snake.BaseMaterial.shader = VisualEffects.instance.baseSnakeShaderAdditiveTinted;
				_snake.BaseMaterial.SetColor("_AdditiveColor", Color.black);
				_snake.BaseMaterial.DOColor(VisualEffects.instance.TurboFlashColor, "_AdditiveColor", 0.3f).SetLoops(-1, LoopType.Yoyo);
			}

			if (_snake.ColorMaterial != null && !DOTween.IsTweening(_snake.ColorMaterial))
			{
				_snake.ColorMaterial.shader = VisualEffects.instance.snakeColorShaderAdditiveTinted;
				_snake.ColorMaterial.SetColor("_AdditiveColor", Color.black);
				_snake.ColorMaterial.DOColor(VisualEffects.instance.TurboFlashColor, "_AdditiveColor", 0.3f).SetLoops(-1, LoopType.Yoyo);
			}

			base.Begin(_snake, owner, _startSegment, _endSegment);
		}

		public override void End()
		{
			base.End();

			if (snake != null)
			{
				if (snake.BaseMaterial != null)
				{
					DOTween.Kill(snake.BaseMaterial, false);
					snake.BaseMaterial.shader = VisualEffects.instance.baseSnakeShader;
				}

				if (snake.ColorMaterial != null)
				{
					DOTween.Kill(snake.ColorMaterial, false);
					snake.ColorMaterial.shader = VisualEffects.instance.snakeColorShader;
				}

				snake = null;
			}
		}
	}
}
