namespace Ixtelin.Toolkit.Common
{
    using System;
    using System.Windows.Media;

    /// <summary>
    /// Hue is in degrees, saturation and value are fractions; the property setters wrap hue into 0
    /// to 360 and clamp S and V to 0 to 1.
    /// </summary>
    public struct HSV
    {
        private double _h;
        private double _s;
        private double _v;

        public HSV(double h, double s, double v)
        {
            // A struct constructor must assign every field before it can call the property
            // setters.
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
            // Each channel is scaled to 0..1, so 255 becomes 1 and 128 becomes about 0.502.
            float red = r / 255f;
            float green = g / 255f;
            float blue = b / 255f;
            float redGreen = Math.Min(red, green);
            float min = Math.Min(redGreen, blue);
            redGreen = Math.Max(red, green);
            float max = Math.Max(redGreen, blue);
            float hue = 0f;
            // Grey, including black and white, has no hue and gets 0, which also avoids dividing
            // by zero.
            if (max == min)
            {
                hue = 0f;
            }
            else if ((max == red) && (green > blue))
            {
                // Red is largest and green is above blue, so the hue falls in 0..60; pure yellow
                // (255,255,0) gives 60.
                hue = (60f * (green - blue)) / (max - min);
            }
            else if ((max == red) && (green < blue))
            {
                // Adding 360 keeps the hue positive; (255,0,128) gives about -30.1 + 360, roughly
                // 329.9.
                hue = ((60f * (green - blue)) / (max - min)) + 360f;
            }
            else
            {
                // Red is largest with green equal to blue only when red is strictly largest, so
                // that case also lands here; its hue stays 0.
                if (max == green)
                {
                    hue = ((60f * (blue - red)) / (max - min)) + 120f;
                }
                else if (max == blue)
                {
                    hue = ((60f * (red - green)) / (max - min)) + 240f;
                }
            }
            // Saturation is the range divided by the maximum; black is caught so the division
            // never sees zero.
            float saturation = (max == 0f) ? 0f : ((max - min) / max);
            return new HSV(hue, saturation, max);
        }

        public Color ToRGB()
        {
            double red;
            double green;
            double blue;
            double num = this.H;
            double num2 = this.S;
            double num3 = this.V;
            // The hue is normalised again here so the sector index below lands in 0..5 for finite
            // input.
            while (num < 0.0)
            {
                num += 360.0;
            }
            while (num >= 360.0)
            {
                num -= 360.0;
            }
            if (num3 <= 0.0)
            {
                red = green = blue = 0.0;
            }
            else if (num2 <= 0.0)
            {
                red = green = blue = num3;
            }
            else
            {
                // The hue is split into a 60 degree sector and a fraction; 90 gives sector 1 with
                // fraction 0.5.
                double num5 = num / 60.0;
                int num6 = (int)Math.Floor(num5);
                double num7 = num5 - num6;
                double num8 = num3 * (1.0 - num2);
                double num9 = num3 * (1.0 - (num2 * num7));
                double num10 = num3 * (1.0 - (num2 * (1.0 - num7)));
                switch (num6)
                {
                    case 0:
                        red = num3;
                        green = num10;
                        blue = num8;
                        break;

                    case 1:
                        red = num9;
                        green = num3;
                        blue = num8;
                        break;

                    case 2:
                        red = num8;
                        green = num3;
                        blue = num10;
                        break;

                    case 3:
                        red = num8;
                        green = num9;
                        blue = num3;
                        break;

                    case 4:
                        red = num10;
                        green = num8;
                        blue = num3;
                        break;

                    case 5:
                        red = num3;
                        green = num8;
                        blue = num9;
                        break;

                    // Sector 6 and sector -1 cover rounding at the 0 and 360 edges and repeat
                    // sectors 0 and 5.
                    case 6:
                        red = num3;
                        green = num10;
                        blue = num8;
                        break;

                    case -1:
                        red = num3;
                        green = num8;
                        blue = num9;
                        break;

                    default:
                        red = green = blue = num3;
                        break;
                }
            }
            // Channels are clamped to 0..255 before the byte casts, which truncate; 127.9 becomes
            // 127.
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
            // Alpha is always fully opaque.
            return Color.FromArgb((byte) 0xff, (byte) red, (byte) green, (byte) blue);
        }

        public double H
        {
            get
            {
                return this._h;
            }
            set
            {
                // Each step adds enough whole turns to make the value non-negative; -30 becomes
                // 330.
                while (value < 0.0)
                {
                    value += (Math.Abs(Math.Truncate((value / 360.0))) + 1.0) * 360.0;
                }
                // Exactly 360 is kept as is; 370 becomes 10.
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
                // Saturation is clamped, not wrapped, so 1.5 becomes 1.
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
                // Value is clamped to 0..1 the same way as saturation.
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
