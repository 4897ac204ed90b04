using UnityEngine;

public static class Vector2Extension
{
    /// <summary>
    /// Rotates counterclockwise about z, e.g. (1,0) by 90 gives (0,1).
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        return Quaternion.Euler(0, 0, degrees) * v;
    }

    /// <summary>
    /// Get a random point that is guaranteed to be within the rect
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static Vector2 RandomPointInRect(this Rect rect)
    {
        // Float Random.Range includes both ends, so a zero-width rect returns its edge.
        return new Vector2(
            Random.Range(rect.xMin, rect.xMax),
            Random.Range(rect.yMin, rect.yMax)
        );
    }

    /// <summary>
    /// Draws a plus sign centred on v with arms of length size.
    /// </summary>
    public static void DebugDrawHatch(this Vector2 v, float size = 1, Color color = default(Color), float dur = 0.5f)
    {
        Debug.DrawRay(v, Vector3.right * size, color, dur);
        Debug.DrawRay(v, Vector3.left * size, color, dur);

        Debug.DrawRay(v, Vector3.up * size, color, dur);
        Debug.DrawRay(v, Vector3.down * size, color, dur);
    }
}
