// Stand-in for UnityEngine.Screen, Resolution, ScreenOrientation and SleepTimeout (Unity engine): a 1080x1920 portrait phone screen, nothing drawn.
using System;

namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Screen
    {
        static int s_Width = 1080;
        static int s_Height = 1920;
        static ScreenOrientation s_Orientation = ScreenOrientation.Portrait;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get { return 440f; } }
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions { get { return new Resolution[] { currentResolution }; } }

        public static ScreenOrientation orientation
        {
            get { return s_Orientation; }
            set
            {
                // AutoRotation is ignored here; Unity turns on automatic rotation for it.
                if (value == ScreenOrientation.Unknown || value == ScreenOrientation.AutoRotation || value == s_Orientation)
                    return;
                bool wasPortrait = s_Orientation == ScreenOrientation.Portrait || s_Orientation == ScreenOrientation.PortraitUpsideDown;
                bool isPortrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                if (wasPortrait != isPortrait)
                {
                    int w = s_Width;
                    s_Width = s_Height;
                    s_Height = w;
                }
                s_Orientation = value;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Takes effect at once here; Unity applies a resolution change at the end of the
            // current frame.
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }
}
