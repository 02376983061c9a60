/*
 * Converts between 8-bit RGB colors and a hue/saturation/value triple, with hue in degrees and
 * saturation and value in the range 0 to 1. FromRGB scales each channel to 0..1, takes the largest
 * and smallest, and derives hue from which channel is largest. ToRGB reverses this by splitting
 * the hue circle into six 60-degree sectors. The property setters keep the fields in range by
 * wrapping hue and clamping saturation and value, and both the constructor and the conversions go
 * through them.
 */
namespace Ixtelin.Toolkit.Common
{
    using System;
    using System.Windows.Media;

    public struct HSV
    {
        private double _h;
        private double _s;
        private double _v;

        public HSV(double h, double s, double v)
        {
            // A struct constructor must assign every field before it may call the property
            // setters, which then wrap or clamp the arguments.
            this._v = this._s = this._h = 0.0;
            this.H = h;
            this.S = s;
            this.V = v;
        }

        public static HSV FromRGB(Color rgb)
        {
            return FromRGB(rgb.R, rgb.G, rgb.B);
        }

        public static HSV FromRGB(byte r, byte g, byte b)
        {
            // Example: (255, 128, 0) gives red 1, green about 0.502 and blue 0, so max 1 and min
            // 0; the red branch gives hue 60 × 0.502 ≈ 30.1, saturation 1 and value 1.
            float red = r / 255f;
            float green = g / 255f;
            float blue = b / 255f;
            float redGreen = Math.Min(red, green);
            float min = Math.Min(redGreen, blue);
            redGreen = Math.Max(red, green);
            float max = Math.Max(redGreen, blue);
            float hue = 0f;
            // Equal max and min is a grey with no defined hue, and this check also keeps the later
            // divisions by max − min from dividing by zero.
            if (max == min)
            {
                hue = 0f;
            }
            else if ((max == red) && (green > blue))
            {
                hue = (60f * (green - blue)) / (max - min);
            }
            else if ((max == red) && (green < blue))
            {
                // When blue exceeds green the red-sector term is negative, so adding 360 keeps hue
                // positive.
                hue = ((60f * (green - blue)) / (max - min)) + 360f;
            }
            else
            {
                // A pure red with green equal to blue reaches this branch as well, matches neither
                // test, and keeps hue 0.
                if (max == green)
                {
                    hue = ((60f * (blue - red)) / (max - min)) + 120f;
                }
                else if (max == blue)
                {
                    hue = ((60f * (red - green)) / (max - min)) + 240f;
                }
            }
            // Black has max 0, so saturation is set to 0 instead of dividing by zero.
            float saturation = (max == 0f) ? 0f : ((max - min) / max);
            return new HSV(hue, saturation, max);
        }

        public Color ToRGB()
        {
            double red;
            double green;
            double blue;
            double hue = this.H;
            double saturation = this.S;
            double value = this.V;
            // Hue is reduced to [0, 360) so that hue / 60 gives a sector from 0 to 5; the H setter
            // can still store exactly 360.
            while (hue < 0.0)
            {
                hue += 360.0;
            }
            while (hue >= 360.0)
            {
                hue -= 360.0;
            }
            // Zero value gives black whatever the hue, and zero saturation gives a grey equal to
            // value.
            if (value <= 0.0)
            {
                red = green = blue = 0.0;
            }
            else if (saturation <= 0.0)
            {
                red = green = blue = value;
            }
            else
            {
                // Example: H 30, S 1, V 1 gives scaledHue 0.5, sector 0, fraction 0.5, min 0 and
                // rising 0.5, so the channels are (1, 0.5, 0) and the color is (255, 127, 0).
                double scaledHue = hue / 60.0;
                int sector = (int)Math.Floor(scaledHue);
                double fraction = scaledHue - sector;
                double min = value * (1.0 - saturation);
                double falling = value * (1.0 - (saturation * fraction));
                double rising = value * (1.0 - (saturation * (1.0 - fraction)));
                switch (sector)
                {
                    case 0:
                        red = value;
                        green = rising;
                        blue = min;
                        break;

                    case 1:
                        red = falling;
                        green = value;
                        blue = min;
                        break;

                    case 2:
                        red = min;
                        green = value;
                        blue = rising;
                        break;

                    case 3:
                        red = min;
                        green = falling;
                        blue = value;
                        break;

                    case 4:
                        red = rising;
                        green = min;
                        blue = value;
                        break;

                    case 5:
                        red = value;
                        green = min;
                        blue = falling;
                        break;

                    // Cases 6 and −1 repeat the channels of sectors 0 and 5, which sit next to
                    // them across the 0/360 wrap.
                    case 6:
                        red = value;
                        green = rising;
                        blue = min;
                        break;

                    case -1:
                        red = value;
                        green = min;
                        blue = falling;
                        break;

                    default:
                        red = green = blue = value;
                        break;
                }
            }
            // Channels are scaled to 0..255 and clamped before the byte casts, which truncate, so
            // 127.5 becomes 127.
            red *= 255.0;
            green *= 255.0;
            blue *= 255.0;
            if (red < 0.0)
            {
                red = 0.0;
            }
            if (red > 255.0)
            {
                red = 255.0;
            }
            if (green < 0.0)
            {
                green = 0.0;
            }
            if (green > 255.0)
            {
                green = 255.0;
            }
            if (blue < 0.0)
            {
                blue = 0.0;
            }
            if (blue > 255.0)
            {
                blue = 255.0;
            }
            return Color.FromArgb(0xff, (byte) red, (byte) green, (byte) blue);
        }

        public double H
        {
            get
            {
                return this._h;
            }
            set
            {
                // A negative hue is raised by whole turns: −30 becomes 330, and −720 becomes 360,
                // which the next loop leaves alone because it only reduces values above 360.
                while (value < 0.0)
                {
                    value += (Math.Abs(Math.Truncate((value / 360.0))) + 1.0) * 360.0;
                }
                // A hue above 360 is taken modulo 360, so 720 becomes 0 and 400 becomes 40.
                while (value > 360.0)
                {
                    value %= 360.0;
                }
                this._h = value;
            }
        }

        public static HSV Black
        {
            get
            {
                return new HSV(0.0, 0.0, 0.0);
            }
        }

        public double S
        {
            get
            {
                return this._s;
            }
            set
            {
                // Saturation is clamped into [0, 1]; each loop runs at most once.
                while (value < 0.0)
                {
                    value = 0.0;
                }
                while (value > 1.0)
                {
                    value = 1.0;
                }
                this._s = value;
            }
        }

        public double V
        {
            get
            {
                return this._v;
            }
            set
            {
                // Value is clamped into [0, 1] the same way as saturation.
                while (value < 0.0)
                {
                    value = 0.0;
                }
                while (value > 1.0)
                {
                    value = 1.0;
                }
                this._v = value;
            }
        }
    }
}
