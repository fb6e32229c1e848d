// Stand-in for Unity's core module: objects live from their construction until destroyed, the clock, colours and
// textures. Not the engine: nothing is drawn, a texture only keeps its size and pixels.
using System.Buffers.Binary;
using System.Diagnostics;

namespace UnityEngine
{
    public class Object : Il2CppSystem.Object
    {
        private static readonly List<Object> Vivos = new();

        public Object()
        {
            lock (Vivos)
                Vivos.Add(this);
        }

        public HideFlags hideFlags { get; set; }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            lock (Vivos)
                return Vivos.OfType<T>().ToArray();
        }

        public static T? FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// The object leaves the live list at once, unlike Unity, which destroys it only after the
        /// current frame's updates.
        /// </summary>
        public static void Destroy(Object objeto)
        {
            lock (Vivos)
                Vivos.Remove(objeto);
            objeto.AoDestruir();
        }

        protected virtual void AoDestruir() { }
    }

    public class MonoBehaviour : Object { }

    public static class Time
    {
        private static readonly Stopwatch Relogio = Stopwatch.StartNew();

        public static float unscaledTime => (float)Relogio.Elapsed.TotalSeconds;
        public static float realtimeSinceStartup => (float)Relogio.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        public static void OpenURL(string url) => Console.WriteLine($"[Application] OpenURL {url}");
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
        public float xMin => x;
        public float yMax => y + height;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    [Flags] public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels = Array.Empty<Color>();

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => Redimensionar(width, height);

        public void SetPixel(int x, int y, Color cor) => _pixels[y * width + x] = cor;

        /// <summary>Here the pixels are already where they are read from.</summary>
        public void Apply() { }

        internal void Redimensionar(int largura, int altura)
        {
            width = largura;
            height = altura;
            _pixels = new Color[largura * altura];
        }
    }

    public static class ImageConversion
    {
        private static readonly byte[] AssinaturaPng = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>True for PNG bytes, whose size is read from the header; false otherwise.</summary>
        public static bool LoadImage(Texture2D textura, byte[] dados)
        {
            // Unlike Unity, which also decodes JPG and fills in the pixels, only PNG is accepted
            // here, and the pixels are left all zero.
            if (dados.Length < 24 || !dados.AsSpan(0, 8).SequenceEqual(AssinaturaPng))
                return false;
            textura.Redimensionar(BinaryPrimitives.ReadInt32BigEndian(dados.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(dados.AsSpan(20)));
            return true;
        }
    }
}
