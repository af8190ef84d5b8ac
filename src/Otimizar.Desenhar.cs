/*
 * Builds a XAML preview of the selected sheet and parses it into the drawing element, then
 * refreshes the navigation, size and usage labels. The sheet outline is drawn first. Then each
 * placed piece adds its fill, art, guides and cut line. Logo placements from the leftovers map
 * follow, but only when that map belongs to the current result. Pieces and logos can fade in with
 * a staggered delay, and their one-shot flags are cleared on every call so the entry plays once.
 * Motion mode Desligado turns animation off, and Reduzido keeps only the fade.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;

namespace BriveVo {
internal sealed partial class Otimizar : Ferramenta {
    private void Desenhar() {
      // With no result or no sheets, the previous drawing and labels stay as they are.
      if (res == null || res.Cartelas.Count == 0) return;
      Cartela sh = res.Cartelas[cartela];
      double ex = sh.Dx - sh.Ix, ey = sh.Dy - sh.Iy;
      Opcoes op = LerOpcoesSeguro();
      // The radius is capped at half the shorter side; for example, Raio 30 on a 40×100 sheet
      // gives 20.
      double ct = op.Cantos ? Math.Min(op.Raio, Math.Min(sh.Rw, sh.Rh) / 2.0) : 0;
      // Stroke width scales with the sheet, so a longest side of 2200 gives a width of 2.
      double fino = Math.Max(sh.Rw, sh.Rh) / 1100.0;
      // pulsarPrevia alone dims the canvas to 0.55, and it pulses only when motion is allowed.
      bool prev = pulsarPrevia && Movimento.Atual != Movimento.Modo.Desligado;
      StringBuilder d = new StringBuilder("<Viewbox xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Stretch='Uniform'><Canvas Width='" + Ui.N(sh.Rw) + "' Height='" + Ui.N(sh.Rh) + "'" + (pulsarPrevia ? " Opacity='0.55'" : "") + ">");
      if (prev) d.Append("<Canvas.Triggers><EventTrigger RoutedEvent='FrameworkElement.Loaded'><BeginStoryboard><Storyboard RepeatBehavior='Forever' AutoReverse='True'><DoubleAnimation Storyboard.TargetProperty='Opacity' From='0.55' To='0.3' Duration='0:0:0.9'/></Storyboard></BeginStoryboard></EventTrigger></Canvas.Triggers>");
      d.Append("<Path Fill='" + ((fundo && corFundo != null) ? Cdr.Hex(corFundo) : "#00000000") + "' Stroke='" + (op.CorteCart ? "#e6007e" : "#6f6b66") + "'" + (op.CorteCart ? "" : " StrokeDashArray='4,3'") + " StrokeThickness='" + Ui.N(fino) + "'><Path.Data><RectangleGeometry Rect='0,0," + Ui.N(sh.Rw) + "," + Ui.N(sh.Rh) + "' RadiusX='" + Ui.N(ct) + "' RadiusY='" + Ui.N(ct) + "'/></Path.Data></Path>");
      HashSet<int> pertoIdx = new HashSet<int>();
      // Each Pertos entry is read as sheet, item, item, and both items on this sheet are flagged.
      if (mostrarPerto) { foreach (int[] x in res.Pertos) { if (x[0] == cartela) { pertoIdx.Add(x[1]); pertoIdx.Add(x[2]); } } }
      bool anim = animarMontagem && Movimento.Atual != Movimento.Modo.Desligado; animarMontagem = false;
      bool reduzido = Movimento.Atual == Movimento.Modo.Reduzido;
      // X is bucketed into twelfths of the width, at least 1 unit each, and items in the same band
      // are ordered by Y. With width 1200, X 250 gives 2.5, which Math.Round takes to band 2.
      List<int> ordem = Enumerable.Range(0, sh.Itens.Count).OrderBy(i => Math.Round(sh.Itens[i].X / Math.Max(1, sh.Rw / 12.0))).ThenBy(i => sh.Itens[i].Y).ToList();
      double[] atr = new double[sh.Itens.Count];
      // The delay step is at most 0.09s and shrinks so starts stay under 1.8s; for example, 40
      // items get 0.045s each.
      double passo = sh.Itens.Count > 0 ? Math.Min(0.09, 1.8 / sh.Itens.Count) : 0;
      for (int k = 0; k < ordem.Count; k++) atr[ordem[k]] = k * passo;
      AtualizarCkGuias();
      for (int i = 0; i < sh.Itens.Count; i++) {
        Colocado u = sh.Itens[i]; Peca p = pecas[u.Pi];
        if (anim) {
          double desloc = Math.Max(sh.Rw, sh.Rh) * 0.06;
          string ini = "0:0:" + atr[i].ToString("0.000", CultureInfo.InvariantCulture);
          // This wrapper starts transparent and raised by 6% of the larger side; it is closed
          // after the cut line.
          d.Append("<Canvas Opacity='0'>" + (reduzido ? "" : "<Canvas.RenderTransform><TranslateTransform Y='-" + Ui.N(desloc) + "'/></Canvas.RenderTransform>") + "<Canvas.Triggers><EventTrigger RoutedEvent='FrameworkElement.Loaded'><BeginStoryboard><Storyboard BeginTime='" + ini + "'><DoubleAnimation Storyboard.TargetProperty='Opacity' To='1' Duration='0:0:0.22'/>" + (reduzido ? "" : "<DoubleAnimation Storyboard.TargetProperty='RenderTransform.(TranslateTransform.Y)' To='0' Duration='0:0:0.32'><DoubleAnimation.EasingFunction><CubicEase EasingMode='EaseOut'/></DoubleAnimation.EasingFunction></DoubleAnimation>") + "</Storyboard></BeginStoryboard></EventTrigger></Canvas.Triggers>");
        }
        double[] c = Geo.Transformar((p.Tudo != null) ? p.Tudo : Encaixe.Retangulo(p), u.Rot, u.X, u.Y);
        bool reto; string arte = ArteXaml(p, cc => Geo.Transformar(cc, u.Rot, u.X, u.Y), ex, ey, sh.Rh, out reto);
        // The outline is filled when ArteXaml reports reto false or the item is flagged; flagged
        // items use salmon, and flagged items with reto true are also faded to 0.6.
        if (!reto || pertoIdx.Contains(i)) d.Append("<Path Fill='" + (pertoIdx.Contains(i) ? "#ffb3a8" : "#cfc9c0") + "'" + (reto ? " Opacity='0.6'" : "") + " Data='" + DadosPoly(c, ex, ey, sh.Rh, 1) + "'/>");
        if (!pertoIdx.Contains(i)) d.Append(arte);
        if (VerGuias) foreach (double[] g in GuiasDe(p)) d.Append(LinhaGuia(DadosLinha(Geo.Transformar(g, u.Rot, u.X, u.Y), ex, ey, sh.Rh), fino, HexGuia));
        if (p.Corte != null) { double[] ct2 = Geo.Transformar(p.Corte, u.Rot, u.X, u.Y); d.Append("<Path Stroke='" + (pertoIdx.Contains(i) ? "#ff5f52" : "#e6007e") + "' StrokeThickness='" + Ui.N(pertoIdx.Contains(i) ? fino * 2.5 : fino) + "' StrokeLineJoin='Round' Data='" + DadosPoly(ct2, ex, ey, sh.Rh, 1) + "'/>"); }
        if (anim) d.Append("</Canvas>");
      }
      bool animArte = animarLogos && Movimento.Atual != Movimento.Modo.Desligado; animarLogos = false;
      List<Sobras.Colocacao> arts;
      // Reference equality ensures that placements computed for an earlier result are ignored.
      if (sobras != null && ReferenceEquals(sobrasDe, res) && sobras.TryGetValue(cartela, out arts)) {
        List<int> ordA = Enumerable.Range(0, arts.Count).OrderBy(i => Math.Round(arts[i].X / Math.Max(1, sh.Rw / 12.0))).ThenBy(i => arts[i].Y).ToList();
        // The stagger works like the pieces, but the step is capped at 0.06s and starts stay under
        // 1.6s.
        double[] atrA = new double[arts.Count]; double pA = arts.Count > 0 ? Math.Min(0.06, 1.6 / arts.Count) : 0;
        for (int k = 0; k < ordA.Count; k++) atrA[ordA[k]] = k * pA;
        for (int i = 0; i < arts.Count; i++) {
          Sobras.Colocacao a = arts[i];
          if (animArte) d.Append(Entrada(atrA[i], Math.Max(sh.Rw, sh.Rh) * 0.04, reduzido));
          // A scale of zero or less is treated as 1.
          Peca lg = logos[a.Logo]; double f = (a.Escala > 0) ? a.Escala : 1.0;
          double[] ca = Geo.Transformar(Escalar((lg.Tudo != null) ? lg.Tudo : Encaixe.Retangulo(lg), f), a.Rot, a.X, a.Y);
          // Unlike pieces, logo polygons get offsets of 0,0.
          d.Append("<Path Fill='#ffcf99' Data='" + DadosPoly(ca, 0, 0, sh.Rh, 1) + "'/>");
          if (lg.Corte != null) d.Append("<Path Stroke='#e6007e' StrokeThickness='" + Ui.N(fino) + "' StrokeLineJoin='Round' Data='" + DadosPoly(Geo.Transformar(Escalar(lg.Corte, f), a.Rot, a.X, a.Y), 0, 0, sh.Rh, 1) + "'/>");
          if (animArte) d.Append("</Canvas>");
        }
      }
      d.Append("</Canvas></Viewbox>");
      El("desenho").Content = Ui.Parse(d.ToString());
      // Navigation appears only with more than one sheet, and the counter is 1-based.
      El("pnNav").Visibility = (res.Cartelas.Count > 1) ? Visibility.Visible : Visibility.Collapsed;
      El("txCart").Text = (cartela + 1) + " de " + res.Cartelas.Count;
      // Sizes are divided by 10 for the cm label, so 3300 becomes 330.0 before formatting.
      El("txMedida").Text = Ui.Br(sh.Rw / 10.0, "0.0") + " × " + Ui.Br(sh.Rh / 10.0, "0.0") + " cm";
      El("txAprov").Text = "aproveitamento " + Ui.Br(res.Util, "0.0") + "%";
    }
  }
}
