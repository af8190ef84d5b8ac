/*
 * Wraps Fazer in three entry points: Processar uses the tool's own settings, while CorteESangria
 * and Automatico fix the margin at 3 with every option on and no colours. Automatico first clears
 * earlier results, then records the new object in criados.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        private bool Processar(dynamic s, double sang)
        {
            return Fazer(s, sang, verCorte, verSang, redondo, corCorte, corSang) != null;
        }

        internal static dynamic CorteESangria(dynamic s)
        {
            return Fazer(s, 3, true, true, true, null, null);
        }

        internal static dynamic Automatico(dynamic s, List<dynamic> criados)
        {
            RemoverAnteriores(s, 3);
            var sc = Fazer(s, 3, true, true, true, null, null, criados);
            if (sc != null && criados != null)
            {
                try
                {
                    // If Id throws, the catch still records sc, so only a result shown to be s
                    // itself is left out.
                    if (Id(sc) != Id(s))
                        criados.Add(sc);
                }
                catch { criados.Add(sc); }
            }
            return sc;
        }
    }
}
