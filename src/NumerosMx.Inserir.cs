/*
 * Builds a number from per-digit SVG files of the chosen style and places it on the active layer
 * as one named group. The typed text is reduced to digits, and every digit file is checked before
 * anything is drawn. Glyphs are laid left to right with a fixed gap. The group is centred on the
 * screen, or on the previously inserted number when replacing, and its StaticID is stored in
 * ultimoId for the next replace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BriveVo
{
    /// <summary>Tabela de números (0–9): digita um número e insere como grupo de vetores SVG.</summary>
    internal sealed partial class NumerosMx : Ferramenta
    {
        void Inserir(bool substituir)
        {
            double x0 = 0, y0 = 0, w = 0, h = 0;
            Cdr.ExigirDoc();
            if (estilo.Length == 0)
                throw new AvisoException("Abra uma coleção e escolha o estilo (ou salve um).");
            // Non-digit characters are dropped, so "a1b2" becomes "12".
            string s = new string(((string)El("tbNum").Text ?? "").Where(c => char.IsDigit(c)).ToArray());
            if (s.Length == 0) throw new AvisoException("Digite o número (só dígitos).");
            string pasta = Path.Combine(Pastas.Numeros, estilo);
            // Distinct lists each missing digit once: for "100" with no 0.svg the message shows
            // just "0".
            string faltam = new string(s.Where(ch => !File.Exists(Path.Combine(pasta, ch + ".svg"))).Distinct().ToArray());
            if (faltam.Length > 0)
                throw new AvisoException("O estilo " + estilo.Replace("\\", " · ") + " não tem o(s) dígito(s): " + faltam);

            // Grey recolouring below is applied only when the style has at most one colour.
            bool monocromatico = CoresDoEstilo().Count <= 1;

            using (new Cdr.Mm())
            using (new Cdr.Desfazer("Números MX"))
            {
                double cx, cy;
                bool trocarNoLugar = false;
                cx = cy = 0;
                // The old group's centre becomes the target; if it no longer exists, the screen
                // centre is used instead.
                if (substituir && ultimoId != 0)
                {
                    dynamic velho = Cdr.AcharShape(ultimoId);
                    if (velho != null)
                    {
                        Cdr.Caixa(velho, out x0, out y0, out w, out h);
                        cx = x0 + w / 2; cy = y0 + h / 2;
                        trocarNoLugar = true;
                        velho.Delete();
                    }
                }
                if (!trocarNoLugar) Cdr.CentroTela(out cx, out cy);

                dynamic doc = Cdr.Doc.ActiveLayer;
                var formas = new List<object>();
                double pad = Cdr.PxParaMm(42), x = 0;   // espaço entre dígitos
                foreach (char ch in s)
                {
                    Svg.Desenho g = Svg.Arquivo(Path.Combine(pasta, ch + ".svg"));
                    // cores → cinza do estilo. Pulado em estilo multicor.
                    double[] nc = g.Nucleo();
                    if (monocromatico)
                        g = g.Recolorido(c => new KeyValuePair<string, string>(Cinza, CinzaCmyk));
                    // dx puts the glyph's left core edge at the running x, and baseY - b flips SVG
                    // y so it points up.
                    double dx = x - nc[0], baseY = nc[3];
                    Func<double, double, double[]> tr = (a, b) => new[] { a + dx, baseY - b };
                    var grp = Cdr.DesenharFormas(doc, g.Formas, tr, null, 0, 1);
                    if (grp == null)
                    {
                        // Already drawn digits are deleted so a failure leaves no partial number.
                        foreach (dynamic f in formas) f.Delete();
                        throw new AvisoException("Não consegui inserir o dígito " + ch + ".");
                    }
                    try { grp.Name = ch.ToString(); } catch { }
                    formas.Add(grp);
                    // With core widths of 10 and a gap of 2, the second digit starts at x = 12.
                    x += (nc[2] - nc[0]) + pad;
                }
                dynamic grupo = Cdr.App.CreateShapeRange();
                foreach (object f in formas) grupo.Add(f);
                // A single digit is not grouped; its only shape is used directly.
                grupo = grupo.Count > 1 ? grupo.Group() : Cdr.Item(grupo, 1);
                grupo.Name = "Número " + s;
                Cdr.Caixa(grupo, out x0, out y0, out w, out h);
                grupo.Move(cx - (x0 + w / 2), cy - (y0 + h / 2));
                ultimoId = (int)grupo.StaticID;
                Cdr.Doc.ClearSelection();
                Cdr.Doc.CreateSelection(grupo);
            }
            troca.Clear(); atualOrig.Clear();
            CoresSelecao();
            // w and h are in millimetres, so a 45 mm width shows as 4.5 cm.
            Aviso("Número " + s + " inserido em vetor, agrupado (" + Ui.Br(w / 10, "0.0") + " × " + Ui.Br(h / 10, "0.0") + " cm). Ctrl+Z desfaz.", ok: true);
        }
    }
}
