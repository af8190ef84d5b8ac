/*
 * Applies a linear gradient to a shape through late-bound calls, with small color and ordering
 * helpers. Degrade maps both gradient endpoints through pre then F and sets the end colors and
 * angle. It then adds the inner stops as whole percentages.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace BriveVo
{
    static partial class Cdr
    {
        static bool Degrade(dynamic sh, Svg.Forma f, Func<double, double, double[]> pre, Func<double[], double[]> F)
        {
            try
            {
                // G holds x0, y0, x1, y1, and each point passes through pre before F.
                double[] p0 = F(pre(f.G[0], f.G[1]));
                double[] p1 = F(pre(f.G[2], f.G[3]));
                Func<string, dynamic> cor = delegate (string h)
                {
                    int r, g, b; Rgb(h, out r, out g, out b);
                    return App.CreateRGBColor(r, g, b);
                };
                List<KeyValuePair<double, string>> paradas = f.Paradas;
                // The angle runs in degrees from start to end, so p0 (0,0) and p1 (0,10) give 90.
                double ang = Math.Atan2(p1[1] - p0[1], p1[0] - p0[0]) * 180.0 / Math.PI;
                sh.Fill.ApplyFountainFill(cor(paradas[0].Value), cor(paradas[paradas.Count - 1].Value),
                                          1, ang, 0, 0, 50, 0);
                dynamic deg = sh.Fill.Fountain;
                try
                {
                    // If setting the endpoints fails, the fill stays as created from the angle
                    // alone.
                    deg.StartX = p0[0]; deg.StartY = p0[1]; deg.EndX = p1[0]; deg.EndY = p1[1];
                }
                catch { }
                int ultimoPos = 0;
                for (int i = 1; i < paradas.Count - 1; i++)
                {
                    // Offsets from 0 to 1 become percents, so 0.333 gives 33. The ends and repeats
                    // of the previous added position are skipped.
                    int pos = (int)Math.Round(paradas[i].Key * 100);
                    if (pos <= 0 || pos >= 100 || pos == ultimoPos) continue;
                    try { deg.Colors.Add(cor(paradas[i].Value), pos); ultimoPos = pos; }
                    catch { }
                }
                return true;
            }
            catch (Exception ex)
            {
                // An empty stop list also lands here, because paradas[0] throws.
                Log.Erro("degrade", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns null for empty input, a part count other than four, or any non-integer part.
        /// </summary>
        static int[] CmykDe(string t)
        {
            if (string.IsNullOrEmpty(t)) return null;
            string[] p = t.Split(',');
            if (p.Length != 4) return null;
            int[] v = new int[4];
            for (int i = 0; i < 4; i++)
                if (!int.TryParse(p[i].Trim(), out v[i])) return null;
            return v;
        }

        static void Rgb(string hex, out int r, out int g, out int b)
        {
            // The three-digit form doubles each digit, so "#f80" becomes "ff8800".
            string h = hex.TrimStart('#'); if (h.Length == 3) h = new string(new char[] { h[0], h[0], h[1], h[1], h[2], h[2] });
            r = Convert.ToInt32(h.Substring(0, 2), 16);
            g = Convert.ToInt32(h.Substring(2, 2), 16);
            b = Convert.ToInt32(h.Substring(4, 2), 16);
        }

        static int ZOrdem(dynamic s, int i)
        {
            // Falls back to i when ZOrder can't be read.
            try { return (int)s.ZOrder; } catch { return i; }
        }
    }
}
