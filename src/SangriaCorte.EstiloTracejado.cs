using System;

#pragma warning disable CS1591

namespace BriveVo
{
    /// <summary>
    /// Fornece o estilo de contorno tracejado usado no eixo de corte da sangria:
    /// um traço longo (estilo 0) ou um ponto (estilo 1).
    /// </summary>
    internal sealed partial class SangriaCorte : Ferramenta
    {
        // Devolve o estilo guardado; se ainda não houver, tenta criá-lo na lista de
        // estilos de contorno da aplicação (três assinaturas de AddStyle) e, se nenhuma
        // funcionar, escolhe o estilo existente de um só traço mais próximo do par
        // (traço, espaço) pedido. O resultado fica guardado para as chamadas seguintes.
        private static object EstiloTracejado(int estilo)
        {
            // A stored null does not count as cached, so a failed lookup is retried on every call.
            if (estilo == 0 && estTraco != null)
                return estTraco;
            if (estilo == 1 && estPonto != null)
                return estPonto;
            // Long dash asks for dash 10, gap 5; dot asks for dash 1, gap 3.
            int traco = estilo == 0 ? 10 : 1, espaco = estilo == 0 ? 5 : 3;
            dynamic eleito = null;
            dynamic estilosTracados = null;
            try { estilosTracados = Cdr.App.OutlineStyles; } catch { }
            if (estilosTracados != null)
            {
                // The first signature that returns a pattern with at least one dash wins; later
                // ones are not tried.
                foreach (Func<object> pedir in new Func<object>[] {
                    () => estilosTracados.AddStyle(1, new object[] { traco, espaco }, false, false),
                    () => estilosTracados.AddStyle(1, new int[] { traco, espaco }, false, false),
                    () => estilosTracados.AddStyle(1, new object[] { traco, espaco }) })
                {
                    try
                    {
                        dynamic padrao = pedir();
                        if (padrao != null && (int)padrao.DashCount > 0) { eleito = padrao; break; }
                    }
                    catch { }
                }
                if (eleito == null)
                {
                    double melhorComp = double.MaxValue;
                    try
                    {
                        int n = estilosTracados.Count;
                        // The style collection is indexed from 1 to Count.
                        for (int i = 1; i <= n; i++)
                        {
                            try
                            {
                                dynamic seg = estilosTracados[i];
                                if ((int)seg.DashCount != 1) continue;
                                double dh, dg;
                                // Falls back to the get_ accessor form when indexed property
                                // access throws.
                                try { dh = seg.DashLength[1]; dg = seg.GapLength[1]; }
                                catch { dh = seg.get_DashLength(1); dg = seg.get_GapLength(1); }
                                // A style with dash 8, gap 4 against 10, 5 scores 2 + 1 = 3.
                                double dv = Math.Abs(dh - traco) + Math.Abs(dg - espaco);
                                // Strict comparison keeps the earliest style on ties.
                                if (dv < melhorComp) { melhorComp = dv; eleito = seg; }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            if (estilo == 0) { estTraco = eleito; } else { estPonto = eleito; }
            return eleito;
        }
    }
}
