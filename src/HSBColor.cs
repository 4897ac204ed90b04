/*
 * Converts a Unity RGB Color to hue, saturation and brightness by the max-min method, copying
 * alpha unchanged.
 */
using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness, each from 0 to 1, plus alpha.
/// </summary>
public struct HSBColor {
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(Color col) {
        float max = Mathf.Max(col.r, Mathf.Max(col.g, col.b));
        float min = Mathf.Min(col.r, Mathf.Min(col.g, col.b));
        float delta = max - min;

        h = 0.0f;
        if (delta > 0.0f) {
            // The largest channel picks a sixth of the hue circle; for example r=1, g=0, b=0.5
            // gives -0.5, then -0.083, which wraps to 0.917.
            if (max == col.r) {
                h = (col.g - col.b) / delta;
            } else if (max == col.g) {
                h = 2.0f + (col.b - col.r) / delta;
            } else {
                h = 4.0f + (col.r - col.g) / delta;
            }
            h /= 6.0f;
            if (h < 0.0f) {
                h += 1.0f;
            }
        }
        // Black gets saturation 0 instead of a division by zero.
        s = max > 0.0f ? delta / max : 0.0f;
        b = max;
        a = col.a;
    }
}
