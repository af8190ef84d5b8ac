/*
 * Holds the Otimizar tool's state for pieces, objects, keys and caches, and draws cut marks on a
 * CorelDRAW layer through dynamic calls. CorteCartela outlines a rectangle with no fill. MarcasL
 * draws L-shaped corner lines and groups them. Assinatura builds a size-and-area string for a
 * piece. Abrir parses a saved layout file and loads it once pieces exist.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        private List<Objeto> objs = new List<Objeto>();
        private List<Peca> pecas = new List<Peca>();
        private string cutKey = "";
        private string guiaKey = "";
        /// <summary>
        /// Static, so these keys are shared by every Otimizar instance, unlike the instance fields
        /// cutKey and guiaKey.
        /// </summary>
        private static string cutKeyAtual = "";
        private static string guiaKeyAtual = "";
        private double zs = 1.0;
        private List<double[]> tamanhos = new List<double[]>();
        private readonly Dictionary<Peca, List<double[]>> guiasCache = new Dictionary<Peca, List<double[]>>();
        private bool cantos = true;
        private string spGuardado = "0,02";
        private string assinatura = "";
        private static readonly string[] Giros = { "Sem giro", "Só 180°", "A cada 90°", "Livre · recomendado" };
        private static readonly double[] Esforcos = { 30, 60, 300 };
        private List<object> guiaShapes = new List<object>();

        private List<Peca> logos = new List<Peca>();
        private List<Objeto> logosObjs = new List<Objeto>();

        /// <summary>
        /// Chamar has an event-handler signature so it can be attached to events; any exception
        /// from Fazer is logged under "evento" and does not propagate.
        /// </summary>
        private sealed class Ponte { public Action<object, object> Fazer; [System.Reflection.Obfuscation(Exclude = true, Feature = "renaming")] public void Chamar(object o, EventArgs e) { try { Fazer(o, e); } catch (Exception ex) { Log.Erro("evento", ex); } } }
        private static readonly string[] BotoesCarga = { "btEncaixar", "btAplicar", "btAtualizar", "btNova", "btPreencher", "btLogosSel", "btLogosLimpar" };

        private static void CorteCartela(dynamic lyr, double rx, double ry, double rw, double rh, Opcoes o, dynamic cor)
        {
            dynamic r = Retangulo(lyr, rx, ry, rw, rh, o);
            // If any styling call fails, the shape keeps its default look but is still named
            // below.
            try
            {
                r.Fill.ApplyNoFill();
                r.Outline.Width = Fio;
                r.Outline.Color.CopyAssign(cor);
            }
            catch { }
            r.Name = "Corte da cartela";
        }

        private static void MarcasL(dynamic lyr, double rx, double ry, double rw, double rh)
        {
            double folga = 5;
            double tam = 10;
            double larg = 0.5;
            // Corners sit folga outside the rectangle: with rx=0 and rw=100, x0=-5 and x1=105, and
            // a 10-unit arm from x0 ends at 5.
            double x0 = rx - folga;
            double x1 = rx + rw + folga;
            double y0 = ry - folga;
            double y1 = ry + rh + folga;
            dynamic sr = Cdr.App.CreateShapeRange();
            Action<double, double, double, double> linha = (ax, ay, bx, by) =>
            {
                dynamic s = lyr.CreateLineSegment(ax, ay, bx, by);
                try
                {
                    s.Outline.Width = larg;
                    s.Outline.Color.CMYKAssign(0, 0, 0, 100);
                }
                catch { }
                sr.Add(s);
            };
            // Each corner gets one horizontal and one vertical arm pointing inward, eight lines in
            // all.
            linha(x0, y0, x0 + tam, y0);
            linha(x0, y0, x0, y0 + tam);
            linha(x1, y0, x1 - tam, y0);
            linha(x1, y0, x1, y0 + tam);
            linha(x0, y1, x0 + tam, y1);
            linha(x0, y1, x0, y1 - tam);
            linha(x1, y1, x1 - tam, y1);
            linha(x1, y1, x1, y1 - tam);
            // If grouping fails, the lines stay on the layer ungrouped and unnamed.
            try
            {
                dynamic grupo = sr.Group();
                grupo.Name = "Marcas de corte";
            }
            catch { }
        }

        private static string Assinatura(Peca p)
        {
            // Width and height are rounded to one decimal and area to a whole number, so W=100.04
            // and W=99.96 both give 100.
            return Ui.N(Math.Round(p.W, 1)) + "x" + Ui.N(Math.Round(p.H, 1)) + "a" + Ui.N(Math.Round(p.AreaPoly));
        }

        internal void Abrir(string arq)
        {
            // The file is read and parsed before the piece check, so a bad file fails before any
            // selection is requested.
            Dictionary<string, object> r = Json.Ler(System.IO.File.ReadAllText(arq));
            if (pecas.Count == 0) Analisar();   // pede a seleção só se ainda não há nada
            if (pecas.Count == 0) throw new AvisoException("Selecione as peças no CorelDRAW antes de abrir um encaixe.");
            Carregar(r);
            Painel.Status("Encaixe aberto. Confira e clique em APLICAR.", Estilos.Verde, false);
        }

        public override void AoFechar() { }
    }
}
