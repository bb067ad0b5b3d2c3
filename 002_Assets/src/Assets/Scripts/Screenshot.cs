/*
 * Renders a camera once into a given render texture, or to the screen when none is given, and
 * copies the pixels into a texture. The previous camera target and active render texture are
 * restored afterward, and the result is passed to onResult before Capture returns.
 */
using UnityEngine;
using System;

public class Screenshot
{
    public static void Capture(Camera camera, Action<Texture2D> onResult = null,
        Texture2D result = null, RenderTexture renderTexture = null,
        int width = 0, int height = 0)
    {
        // An existing result texture sets the size. Otherwise a width or height of zero falls back
        // to the screen size.
        if (result != null)
        {
            width = result.width;
            height = result.height;
        }
        else
        {
            if (width == 0) width = Screen.width;
            if (height == 0) height = Screen.height;
        }

        RenderTexture rtBuffer = camera.targetTexture;
        RenderTexture rtOld = RenderTexture.active;

        RenderTexture.active = renderTexture;
        camera.targetTexture = renderTexture;
        camera.Render();

        if (result == null)
        {
            result = new Texture2D(width, height, TextureFormat.ARGB32, true);
        }
        // ReadPixels copies from the active render target set above, so this must run before the
        // old target is restored.
        result.ReadPixels(new Rect(0, 0, width, height), 0, 0, true);
        result.Apply();
        camera.targetTexture = rtBuffer;
        RenderTexture.active = rtOld;

        if (onResult != null)
        {
            onResult(result);
        }
    }
}
