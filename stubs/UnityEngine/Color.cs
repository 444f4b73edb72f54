// Stand-in for Unity's UnityEngine.Color and UnityEngine.ColorUtility (DrainPlan runs without Unity).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f, 1f);

        // H, S and V in 0..1; alpha 1. Values are not clamped (Unity's hdr default).
        public static Color HSVToRGB(float H, float S, float V)
        {
            if (S == 0f)
                return new Color(V, V, V, 1f);
            if (V == 0f)
                return black;

            float h6 = H * 6f;
            int sector = (int)Math.Floor(h6);
            float f = h6 - sector;
            float p = V * (1f - S);
            float q = V * (1f - S * f);
            float t = V * (1f - S * (1f - f));
            switch (sector)
            {
                case 0: return new Color(V, t, p, 1f);
                case 1: return new Color(q, V, p, 1f);
                case 2: return new Color(p, V, t, 1f);
                case 3: return new Color(p, q, V, 1f);
                case 4: return new Color(t, p, V, 1f);
                case 5: return new Color(V, p, q, 1f);
                case 6: return new Color(V, t, p, 1f);   // H == 1 wraps to red
                case -1: return new Color(V, p, q, 1f);  // H just below 0
                default: return new Color(0f, 0f, 0f, 1f);
            }
        }

        // Hue, saturation and value, each in 0..1.
        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r)
                ToHSV(4f, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
            else if (rgbColor.g > rgbColor.r)
                ToHSV(2f, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
            else
                ToHSV(0f, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
        }

        static void ToHSV(float offset, float dominant, float c1, float c2, out float H, out float S, out float V)
        {
            V = dominant;
            if (V == 0f)
            {
                H = 0f;
                S = 0f;
                return;
            }
            float smallest = Math.Min(c1, c2);
            float diff = V - smallest;
            if (diff > 0f)
            {
                S = diff / V;
                H = offset + (c1 - c2) / diff;
            }
            else
            {
                S = 0f;
                H = offset + (c1 - c2);
            }
            H /= 6f;
            if (H < 0f)
                H += 1f;
        }

        // Like Unity: colours are equal when they differ by less than 1e-5 (as 4D vectors).
        public static bool operator ==(Color lhs, Color rhs)
        {
            float dr = lhs.r - rhs.r, dg = lhs.g - rhs.g, db = lhs.b - rhs.b, da = lhs.a - rhs.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
        }
        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

        public override bool Equals(object other) =>
            other is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);

        // Channel as a byte 0..255, the way Unity converts Color to Color32.
        internal static byte ToByte(float channel) => (byte)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color) =>
            string.Format("{0:X2}{1:X2}{2:X2}", Color.ToByte(color.r), Color.ToByte(color.g), Color.ToByte(color.b));

        public static string ToHtmlStringRGBA(Color color) =>
            string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", Color.ToByte(color.r), Color.ToByte(color.g),
                Color.ToByte(color.b), Color.ToByte(color.a));

        // Accepts "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 0f);
            // Strings without a leading '#' give false in this stub, unlike Unity, which also
            // parses a set of colour names such as "red" or "cyan".
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#')
                return false;
            string hex = htmlString.Substring(1);

            // Short forms repeat each digit: "#F80" is "#FF8800".
            if (hex.Length == 3 || hex.Length == 4)
            {
                string longHex = "";
                foreach (char c in hex)
                    longHex += new string(c, 2);
                hex = longHex;
            }
            if (hex.Length == 6)
                hex += "FF";
            if (hex.Length != 8)
                return false;

            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    return false;
            }
            color = new Color(bytes[0] / 255f, bytes[1] / 255f, bytes[2] / 255f, bytes[3] / 255f);
            return true;
        }
    }
}
