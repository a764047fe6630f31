// Stand-in for Android (Mono.Android): Android.Graphics (colours, bitmaps, text measuring) and
// Android.Graphics.Drawables.
using System;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            argb = (uint)(a << 24 | r << 16 | g << 8 | b);
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a)
        {
        }

        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        public static Color White => new Color(255, 255, 255);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 128, 0);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color Gray => new Color(128, 128, 128);
        public static Color DarkGreen => new Color(0, 100, 0);
        public static Color Orange => new Color(255, 165, 0);
        public static Color DarkOrange => new Color(255, 140, 0);
        public static Color Purple => new Color(128, 0, 128);

        public override string ToString() => "#" + argb.ToString("X8");
    }

    /// <summary>Pixels in ARGB, readable back (GetPixel).</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        readonly int[] pixels;

        Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            pixels = new int[width * height];
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// The config is ignored, and a zero width or height gives an empty bitmap here, where
        /// Android throws IllegalArgumentException.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public int GetPixel(int x, int y) => pixels[y * Width + x];

        public void SetPixel(int x, int y, int color) => pixels[y * Width + x] = color;

        public sealed class Config : Java.Lang.Object
        {
            Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    /// <summary>Measures text as half the text size per character.</summary>
    public class Paint : Java.Lang.Object
    {
        public Paint(PaintFlags flags)
        {
        }

        public virtual float TextSize { get; set; } = 14;

        public virtual float MeasureText(string text) => (text?.Length ?? 0) * TextSize / 2;

        public virtual void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Set(0, -(int)TextSize, (int)MeasureText(text.Substring(start, end - start)), 0);
        }
    }

    public sealed class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public int Top { get; set; }
        public int Bottom { get; set; }

        public int Height() => Bottom - Top;

        /// <summary>
        /// Only top and bottom are kept and left and right are dropped, unlike Android's Rect,
        /// which stores all four sides.
        /// </summary>
        public void Set(int left, int top, int right, int bottom)
        {
            Top = top;
            Bottom = bottom;
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            Mode()
            {
            }

            public static Mode SrcAtop { get; } = new Mode();
        }
    }

    public enum TypefaceStyle
    {
        Bold = 1
    }

    public class Typeface : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>The colour filter set (null when cleared), for the host to show.</summary>
        public Color? ColorFilter { get; private set; }

        /// <summary>
        /// The mode is ignored and only the colour is recorded, where Android blends the drawable
        /// with the colour by that mode.
        /// </summary>
        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilter = color;
        }

        public virtual void ClearColorFilter()
        {
            ColorFilter = null;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public virtual Color Color { get; set; }
    }

    /// <summary>A drawable resource (the images are placeholders; the view's resource id is what is shown).</summary>
    internal sealed class ResourceDrawable : Drawable
    {
    }
}
