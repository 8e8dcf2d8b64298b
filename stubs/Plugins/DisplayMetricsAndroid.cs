// Stand-in for the Android display-metrics plug-in (not the plug-in): there is no Android display
// here, so the metrics are the engine stand-in's screen size at a fixed density.
using UnityEngine;

public static class DisplayMetricsAndroid
{
    public static float DensityDPI { get; private set; }
    public static float XDPI { get; private set; }
    public static float YDPI { get; private set; }
    public static int WidthPixels { get; private set; }
    public static int HeightPixels { get; private set; }

    public static void DisplayMetricsAndroidSet()
    {
        DensityDPI = XDPI = YDPI = 227f;
        WidthPixels = Screen.width;
        HeightPixels = Screen.height;
    }
}
