// Stand-in for Mapsui 2.x: Mapsui.Styles (styles hold their values; nothing is drawn) and BitmapRegistry.
using System.Collections.Generic;
using System.IO;

namespace Mapsui.Styles
{
    public interface IStyle { }

    public class Style : IStyle { }

    public class Color
    {
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public int A { get; set; }

        public Color(int r, int g, int b, int a = 255) { R = r; G = g; B = b; A = a; }

        public static Color Blue => new Color(0, 0, 255);
        public static Color White => new Color(255, 255, 255);

        public override bool Equals(object obj) => obj is Color c && c.R == R && c.G == G && c.B == B && c.A == A;
        public override int GetHashCode() => (R << 24) ^ (G << 16) ^ (B << 8) ^ A;
    }

    public class Pen
    {
        public Color Color { get; set; }
        public double Width { get; set; }

        public Pen(Color color, double width = 1) { Color = color; Width = width; }
    }

    public class Brush
    {
        public Color Color { get; set; }
    }

    public class Offset
    {
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsRelative { get; set; }

        public Offset(double x, double y, bool isRelative = false) { X = x; Y = y; IsRelative = isRelative; }
    }

    public class VectorStyle : Style
    {
        public Pen Line { get; set; }
        public Brush Fill { get; set; }
    }

    public class SymbolStyle : VectorStyle
    {
        public int BitmapId { get; set; } = -1;
        public double SymbolScale { get; set; } = 1;
        public Offset SymbolOffset { get; set; } = new Offset(0, 0);
    }

    public class LabelStyle : Style
    {
        public enum HorizontalAlignmentEnum { Left, Right, Center }
        public enum VerticalAlignmentEnum { Bottom, Top, Center }

        public string Text { get; set; }
        public Brush BackColor { get; set; }
        public HorizontalAlignmentEnum HorizontalAlignment { get; set; } = HorizontalAlignmentEnum.Center;
        public VerticalAlignmentEnum VerticalAlignment { get; set; } = VerticalAlignmentEnum.Center;
    }

    public class BitmapRegistry
    {
        public static BitmapRegistry Instance { get; } = new BitmapRegistry();
        private readonly List<byte[]> Bitmaps = new List<byte[]>();

        // Keeps the stream's bytes; the id is the index of the stored bitmap.
        public int Register(Stream bitmapData)
        {
            var bytes = new MemoryStream();
            // The stream is read to its end at registration; Mapsui keeps the object it is given
            // and reads it only when drawing.
            bitmapData.CopyTo(bytes);
            lock (Bitmaps)
            {
                Bitmaps.Add(bytes.ToArray());
                return Bitmaps.Count - 1;
            }
        }

        public byte[] Get(int id)
        {
            lock (Bitmaps)
                return Bitmaps[id];
        }
    }
}
