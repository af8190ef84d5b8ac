/*
 * Test doubles for the CorelDRAW members that the add-in reads through dynamic: colors with
 * CMYK/RGB conversion, an application, fill, outline, curve and shape. ComApp places an
 * application in Cdr.App for the span of a using block and puts the previous one back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

// Cdr.App, Painel e Config são globais: os testes rodam um de cada vez.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Objetos de teste com os membros que o código lê do CorelDRAW por dynamic (públicos: o binder
// do add-in só enxerga membros públicos).
namespace BriveVo.Tests
{
    public class FakeCor
    {
        /// <summary>
        /// Type 2 marks the CMYK fields as current and 5 the RGB ones, as the two conversions set
        /// them. Tint starts at 100.
        /// </summary>
        public int Type = 2, CMYKCyan, CMYKMagenta, CMYKYellow, CMYKBlack, RGBRed, RGBGreen, RGBBlue, Tint = 100;
        string nome = "";
        /// <summary>
        /// IndexerName compiles this indexer as a property named Name with a bool parameter, and
        /// the bool is ignored.
        /// </summary>
        [IndexerName("Name")] public string this[bool b] { get { return nome; } }
        /// <summary>
        /// Both representations are filled: the RGB fields come from ConvertToRGB and Type is then
        /// set back to 2. For example, Cmyk(0,40,80,0) also holds RGB 255,153,51.
        /// </summary>
        public static FakeCor Cmyk(int c, int m, int y, int k, string nome = "")
        { var f = new FakeCor { CMYKCyan = c, CMYKMagenta = m, CMYKYellow = y, CMYKBlack = k, nome = nome }; f.ConvertToRGB(); f.Type = 2; return f; }
        public static FakeCor Rgb(int r, int g, int b) { var f = new FakeCor { Type = 5, RGBRed = r, RGBGreen = g, RGBBlue = b }; return f; }
        public void CopyAssign(object o)
        {
            // The cast throws for anything that is not a FakeCor.
            var c = (FakeCor)o;
            Type = c.Type; nome = c.nome; Tint = c.Tint;
            CMYKCyan = c.CMYKCyan; CMYKMagenta = c.CMYKMagenta; CMYKYellow = c.CMYKYellow; CMYKBlack = c.CMYKBlack;
            RGBRed = c.RGBRed; RGBGreen = c.RGBGreen; RGBBlue = c.RGBBlue;
        }
        public void ConvertToRGB()
        {
            if (Type == 5) return;
            // Each channel is 255·(1−ink)·(1−K). For M 40 with K 0, green is 255·0.6 = 153.
            double k = 1 - CMYKBlack / 100.0;
            RGBRed = (int)Math.Round(255 * (1 - CMYKCyan / 100.0) * k);
            RGBGreen = (int)Math.Round(255 * (1 - CMYKMagenta / 100.0) * k);
            RGBBlue = (int)Math.Round(255 * (1 - CMYKYellow / 100.0) * k);
            Type = 5;
        }
        public void ConvertToCMYK()
        {
            if (Type == 2) return;
            // K comes from the brightest channel, and each ink is that channel's shortfall
            // relative to it. RGB 255,153,51 gives K 0, C 0, M 40, Y 80. Black gives all inks 0
            // and K 100.
            double r = RGBRed / 255.0, g = RGBGreen / 255.0, b = RGBBlue / 255.0, mx = Math.Max(r, Math.Max(g, b));
            CMYKBlack = (int)Math.Round(100 * (1 - mx));
            Func<double, int> t = v => mx <= 0 ? 0 : (int)Math.Round(100 * (mx - v) / mx);
            CMYKCyan = t(r); CMYKMagenta = t(g); CMYKYellow = t(b); Type = 2;
        }
    }

    public class FakeApp
    {
        public FakeCor CreateRGBColor(int r, int g, int b) { return FakeCor.Rgb(r, g, b); }
        public FakeCor CreateCMYKColor(int c, int m, int y, int k) { return FakeCor.Cmyk(c, m, y, k); }
    }

    public class FakeFill { public int Type; public FakeCor UniformColor; }
    public class FakeEstilo { public int DashCount; }
    public class FakeContorno { public int Type; public FakeCor Color; public FakeEstilo Style = new FakeEstilo(); public double Width; }
    public class FakeCurva { public bool Closed = true; public List<object> SubPaths = new List<object>(); }

    public class FakeShape
    {
        public int Type = 3, StaticID;
        public string Name = "";
        public FakeFill Fill = new FakeFill();
        public FakeContorno Outline = new FakeContorno();
        public FakeCurva Curve = new FakeCurva();
        public List<FakeShape> Shapes = new List<FakeShape>();
        public object PowerClip;
        public double PositionX, PositionY, SizeWidth = 10, SizeHeight = 10;

        // Caixa x, y, largura, altura.
        public FakeShape Em(double x, double y, double w, double h) { PositionX = x; PositionY = y; SizeWidth = w; SizeHeight = h; return this; }
        public FakeShape Linha(FakeCor c, int tracos = 0) { Outline.Type = 1; Outline.Color = c; Outline.Style.DashCount = tracos; return this; }
        public FakeShape Cheia(FakeCor c) { Fill.Type = 1; Fill.UniformColor = c; return this; }
        /// <summary>
        /// The box is exactly the stored position and size, and the bool is ignored.
        /// </summary>
        public void GetBoundingBox(out double x, out double y, out double w, out double h, bool b) { x = PositionX; y = PositionY; w = SizeWidth; h = SizeHeight; }
    }

    // Põe um Application de teste em Cdr.App e devolve o anterior no fim.
    public sealed class ComApp : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body replaces Cdr.App, so Dispose puts
        /// back whatever was there, including inside nested uses.
        /// </summary>
        readonly object antes = Cdr.App;
        public ComApp(object app = null) { Cdr.App = app ?? new FakeApp(); }
        public void Dispose() { Cdr.App = antes; }
    }
}
