/*
 * Rotates 2D vectors counterclockwise about the origin by a given number of degrees.
 */
using UnityEngine;

public static class MathUtil
{
    /// <summary>
    /// 向量绕原点旋转degrees度(逆时针)
    /// </summary>
    public static Vector2 RotateRound(Vector2 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float cos = Mathf.Cos(rad);
        float sin = Mathf.Sin(rad);
        // Example: (1, 0) rotated by 90 gives about (0, 1).
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }
}
