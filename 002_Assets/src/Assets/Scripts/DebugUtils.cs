/*
 * Draws a rectangle outline in the scene view as four debug lines around a center point.
 */
using UnityEngine;

public class DebugUtils {

    public static void DrawRect(Vector3 center, Vector3 halfExtents, Vector3 xAxis, Vector3 yAxis, Color color, float duration = 0)
    {
        // Vector3.Scale multiplies component by component. So axes (1,0,0) and (0,0,1) with
        // halfExtents (2,0,3) put the corners at ±2 on x and ±3 on z.
        Vector3 halfDirX = Vector3.Scale(xAxis, halfExtents);
        Vector3 halfDirY = Vector3.Scale(yAxis, halfExtents);

        Debug.DrawLine(center - halfDirX - halfDirY, center + halfDirX - halfDirY, color, duration);
        Debug.DrawLine(center + halfDirX - halfDirY, center + halfDirX + halfDirY, color, duration);

        Debug.DrawLine(center + halfDirX + halfDirY, center - halfDirX + halfDirY, color, duration);
        Debug.DrawLine(center - halfDirX + halfDirY, center - halfDirX - halfDirY, color, duration);
    }
}
