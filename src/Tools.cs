using UnityEngine;

/// <summary>
/// Easing curves used by the coroutines: each maps a time fraction from 0 to 1 onto a progress
/// from 0 to 1 with the named shape.
/// </summary>
public static class Tools
{
    public enum Flavor
    {
        LINEAR,
        SMOOTH,
        SMOOTHER,
        SIN,
        COS,
        CUBE_UP,
        CUBE_DOWN
    }

    public static float Juice(float t, Flavor flavor = Flavor.SMOOTH)
    {
        // Callers pass time / duration, which passes 1 on the last frame.
        t = Mathf.Clamp01(t);
        switch (flavor)
        {
            case Flavor.SMOOTH:
                return t * t * (3f - 2f * t);
            case Flavor.SMOOTHER:
                return t * t * t * (t * (6f * t - 15f) + 10f);
            case Flavor.SIN:
                // Eases out: fast at the start, slowing into 1.
                return Mathf.Sin(t * Mathf.PI * 0.5f);
            case Flavor.COS:
                // Eases in: slow at the start, speeding into 1.
                return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            case Flavor.CUBE_UP:
                // A rise that slows into its top.
                float u = 1f - t;
                return 1f - u * u * u;
            case Flavor.CUBE_DOWN:
                // A fall that speeds up toward the bottom.
                return t * t * t;
            default:
                return t;
        }
    }
}
