// Stand-in for Unity's textures, sprites, materials, ImageConversion and Graphics.Blit (DrainPlan runs without Unity).
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }

    public enum RenderTextureFormat { Default }

    public enum RenderTextureReadWrite { Default }

    /// <summary>
    /// A picture held in memory: 4 bytes (R, G, B, A) a pixel, rows from the bottom up as in Unity.
    /// </summary>
    public class Texture : Object
    {
        internal byte[] pixels;

        internal Texture(int width, int height)
        {
            Resize(width, height);
        }

        public int width { get; private set; }

        public int height { get; private set; }

        /// <summary>New size; the pixels become transparent black.</summary>
        internal void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        internal void PutPixel(int x, int y, Color color)
        {
            int i = (y * width + x) * 4;
            pixels[i] = ToByte(color.r);
            pixels[i + 1] = ToByte(color.g);
            pixels[i + 2] = ToByte(color.b);
            pixels[i + 3] = ToByte(color.a);
        }

        private static byte ToByte(float value)
        {
            return (byte)MathF.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
            PutPixel(x, y, color);
        }

        /// <summary>Unity uploads the pixels to the GPU here; there is no GPU.</summary>
        public void Apply()
        {
        }

        /// <summary>Copies the source rectangle of RenderTexture.active to (destX, destY) here.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            if (from == null)
            {
                Debug.LogError("ReadPixels: no RenderTexture is active and there is no screen to read.");
                return;
            }
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int fromX = (int)source.x + x, fromY = (int)source.y + y;
                    int toX = destX + x, toY = destY + y;
                    if (fromX < from.width && fromY < from.height && toX < width && toY < height)
                    {
                        Array.Copy(from.pixels, (fromY * from.width + fromX) * 4, pixels, (toY * width + toX) * 4, 4);
                    }
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height)
        {
        }

        /// <summary>Multisampling has no effect: nothing is drawn.</summary>
        public int antiAliasing = 1;

        /// <summary>The texture that ReadPixels reads from.</summary>
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        /// <summary>Nothing is pooled: the garbage collector frees the texture.</summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        /// <summary>Sets every pixel to one colour (Camera.Render clears to its background).</summary>
        internal void Fill(Color color)
        {
            PutPixel(0, 0, color);
            for (int i = 4; i < pixels.Length; i += 4)
            {
                Array.Copy(pixels, 0, pixels, i, 4);
            }
        }
    }

    public sealed class Sprite : Object
    {
        private Texture2D spriteTexture;
        private Rect spriteRect;

        /// <summary>Pivot as a fraction of the rect (0,0 bottom left).</summary>
        internal Vector2 pivot;

        private Sprite()
        {
        }

        public Rect rect => spriteRect;

        public Texture2D texture => spriteTexture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { spriteTexture = texture, spriteRect = rect, pivot = pivot };
        }

        /// <summary>A 4x4 white sprite standing in for missing art.</summary>
        internal static Sprite Blank(string name)
        {
            Texture2D texture = new Texture2D(4, 4);
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 4; x++)
                {
                    texture.SetPixel(x, y, Color.white);
                }
            }
            texture.name = name;
            Sprite sprite = Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }

    /// <summary>PNG/JPG reading through StbImageSharp and PNG writing through StbImageWriteSharp.</summary>
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            byte[] topDown = FlipRows(tex.pixels, tex.width, tex.height);
            using MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(topDown, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        /// <summary>Decodes a PNG or JPG into the texture, which takes the image's size. False if not an image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            tex.Resize(image.Width, image.Height);
            tex.pixels = FlipRows(image.Data, image.Width, image.Height);
            return true;
        }

        /// <summary>Image files list rows top-down, Unity textures bottom-up.</summary>
        private static byte[] FlipRows(byte[] rgba, int width, int height)
        {
            byte[] flipped = new byte[rgba.Length];
            int row = width * 4;
            for (int y = 0; y < height; y++)
            {
                Array.Copy(rgba, y * row, flipped, (height - 1 - y) * row, row);
            }
            return flipped;
        }
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest, scaled to dest's size by nearest neighbour.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
            {
                int sourceY = y * source.height / dest.height;
                for (int x = 0; x < dest.width; x++)
                {
                    int sourceX = x * source.width / dest.width;
                    Array.Copy(source.pixels, (sourceY * source.width + sourceX) * 4, dest.pixels, (y * dest.width + x) * 4, 4);
                }
            }
        }
    }

    /// <summary>Keeps the colours that src reads and writes; nothing is drawn.</summary>
    public class Material : Object
    {
        [SerializeField] private List<string> colorNames = new List<string>();
        [SerializeField] private List<Color> colorValues = new List<Color>();

        /// <summary>A material made by the host; "_Color" starts white, as in Unity's shaders.</summary>
        internal Material(string name)
        {
            this.name = name;
            SetColor("_Color", Color.white);
        }

        public Material(Material source)
        {
            name = source.name;
            colorNames.AddRange(source.colorNames);
            colorValues.AddRange(source.colorValues);
            mainTextureScale = source.mainTextureScale;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Vector2 mainTextureScale = new Vector2(1f, 1f);

        public void SetColor(string name, Color value)
        {
            int i = colorNames.IndexOf(name);
            if (i < 0)
            {
                colorNames.Add(name);
                colorValues.Add(value);
            }
            else
            {
                colorValues[i] = value;
            }
        }

        /// <summary>The colour set under name; clear (0,0,0,0) if none was set.</summary>
        public Color GetColor(string name)
        {
            int i = colorNames.IndexOf(name);
            return i < 0 ? Color.clear : colorValues[i];
        }

        public void EnableKeyword(string keyword)
        {
        }
    }
}
