/*
 * Collects the palettes whose checkboxes are ticked and shows their colour total and page size on
 * screen. Escolhidas feeds Total, which also scales the page by the height the chosen palettes
 * need. Tipo maps a colour's type code to a category label.
 */
using System; using System.Collections.Generic; using System.Globalization; using System.IO; using System.Linq;
using System.Windows; using System.Windows.Controls; using System.Windows.Media; using System.Windows.Shapes; using Microsoft.Win32;

namespace BriveVo
{
    sealed partial class ProvaCor : Ferramenta
    {
        List<Pal> Escolhidas()
        {
            var o = new List<Pal>();
            dynamic c = El("lista").Content;
            for (int i = 0; i < paletas.Count; i++)
            {
                // Checkbox names are "ck" plus the palette index, so their order must match
                // paletas; boxes not found are skipped.
                var cb = Ui.Achar(c, "ck" + i);
                if (cb != null && (cb.IsChecked == true)) o.Add(paletas[i]);
            }
            return o;
        }

        void Total()
        {
            var e = Escolhidas();
            int total = e.Sum(p => p.Total);
            double w, h; Medidas(out w, out h);
            double iw, ih;
            Escala(w, h, AlturaPagina(e.Select(p => p.Total)), out iw, out ih);
            dynamic txTotal = El("txTotal");
            txTotal.Text = total + (total == 1 ? " cor" : " cores") + " · 1 página";
            dynamic txTam = El("txTam");
            // A height of zero or less shows the scaled height ih, marked "(auto)".
            txTam.Text = Ui.N(Math.Round(w)) + " × " + (h > 0 ? Ui.N(Math.Round(h)) : Ui.N(ih) + " (auto)") + " mm";
        }

        static string Tipo(dynamic c)
        {
            // If reading Type or IsSpot throws, s stays -1 and spot false, which falls through to
            // the last category.
            int s = -1; try { s = (int)c.Type; } catch { }
            bool spot = false; try { spot = (bool)c.IsSpot; } catch { }
            if (spot || s == 1 || s == 14 || s == 25 || s == 22) return OrdemTipos[2];
            if (s == 2 || s == 4) return OrdemTipos[0];
            if (s == 5) return OrdemTipos[1];
            if (s == 9 || s == 8) return OrdemTipos[3];
            if (s == 6 || s == 7) return OrdemTipos[4];
            if (s == 12) return OrdemTipos[5];
            return OrdemTipos[6];
        }
        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 gives 2.
        /// </summary>
        static int I(object v) { return (int)Math.Round(Convert.ToDouble(v, CultureInfo.InvariantCulture)); }
    }
}
