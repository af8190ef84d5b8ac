using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        // Papel de cada forma pelo contorno: dobra ('c') pela chave de cor de
        // corte atual ou pelo nome da cor, guia ('g') pela chave de guia, por
        // traço tracejado ou por cor predominantemente verde; demais = 'a'.
        private static string PapelDe(dynamic f)
        {
            int[] demArq = null;
            string _nomeArq = null;
            try
            {
                int cor = 0;
                // If the fill can't be read, it stays 0 and the shape counts as unfilled.
                try { cor = (int)f.Fill.Type; }
                catch { }
                if ((int)f.Outline.Type != 1) return "a";
                if (cor != 0 && !Analise.Aberta(f)) return "a";
                var chave = Analise.ChaveCor(f.Outline.Color, out demArq, out _nomeArq);
                bool tracejado = false;
                try { tracejado = (int)f.Outline.Style.DashCount > 0; }
                catch { }
                // Checked before the guide rules, so a dashed outline matching the cut key stays
                // 'c'. An empty key never matches.
                if ((cutKeyAtual.Length > 0 && chave == cutKeyAtual) || Analise.NomeEhCorte(_nomeArq))
                    return "c";
                // Index 1 must exceed both others by more than 30, so {100,131,100} is a guide and
                // {100,130,100} is not.
                if ((guiaKeyAtual.Length > 0 && chave == guiaKeyAtual) || tracejado
                    || (demArq != null && demArq[1] > demArq[0] + 30 && demArq[1] > demArq[2] + 30))
                    return "g";
            }
            catch { }
            return "a";
        }
    }
}
