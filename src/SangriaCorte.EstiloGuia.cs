using System;
using System.Globalization;

namespace BriveVo
{
    sealed partial class SangriaCorte : Ferramenta
    {
        /// <summary>
        /// Aplica o estilo da guia de corte a uma Shape: contorno ativo,
        /// espessura em Config("guia_espessura") em pontos (convertida para mm),
        /// cor opcional com tinta 100% e o tracejado configurado.
        /// </summary>
        internal static void EstiloGuia(dynamic s, dynamic cor)
        {
            double esp = 1.0;
            // Commas become dots so "1,0" parses under the invariant culture.
            double.TryParse((Config.Ler("guia_espessura", "1,0") ?? "1,0").Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out esp);
            // A failed parse leaves esp at 0, which this resets to 1 point.
            if (esp <= 0) esp = 1.0;
            int trc = EstiloGuia();
            s.Outline.Type = 1;
            // Points to millimetres: 1 pt × 25.4/72 ≈ 0.353 mm.
            using (var lm = new Cdr.Mm()) s.Outline.Width = esp * 25.4 / 72.0;
            if (cor != null)
            {
                s.Outline.Color.CopyAssign(cor);
                try { s.Outline.Color.Tint = 100; } catch { }
            }
            AplicarTraco(s, trc);
        }

        // Estilo salvo da guia (0 tracejado, 1 pontilhado, 2 cheio).
        internal static int EstiloGuia()
        {
            int e; int.TryParse(Config.Ler("guia_estilo", "0"), out e);
            return Math.Max(0, Math.Min(2, e));
        }
    }
}
