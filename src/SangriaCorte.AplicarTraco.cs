/*
 * Sets a shape's outline to solid (estilo 2) or to one of two dashed patterns (0 or 1). It first
 * assigns a prepared style, then checks the result with Tracejada. If the result does not match,
 * it edits the dash settings of the current style directly. It returns whether the outline finally
 * matches.
 */
using System;

namespace BriveVo
{
    sealed partial class SangriaCorte : Ferramenta
    {
        /// <summary>
        /// Traço: 0 e 1=tracejado, 2=cheio.
        /// </summary>
        internal static bool AplicarTraco(dynamic s, int estilo)
        {
            dynamic outline = estilo == 2 ? EstiloCheio() : EstiloTracejado(estilo);
            if (outline != null)
            {
                try { s.Outline.Style = outline; }
                catch (Exception ex) { Log.Erro("traço: aplicar estilo", ex); }
            }
            // For estilo 2 success means Tracejada is false; for 0 or 1 it means true.
            if (estilo == 2 ? !Tracejada(s) : Tracejada(s)) return true;

            // O estilo pronto não pegou: ajusta os traços do estilo atual e devolve.
            try
            {
                dynamic estiloAtual = s.Outline.Style;
                if (estilo == 2)
                {
                    estiloAtual.DashCount = 0;
                }
                else
                {
                    estiloAtual.DashCount = 1;
                    // Estilo 0 gives a dash of 10 with a gap of 5; estilo 1 gives a dash of 1 with
                    // a gap of 3.
                    estiloAtual.DashLength[1] = estilo == 0 ? 10 : 1;
                    estiloAtual.GapLength[1] = estilo == 0 ? 5 : 3;
                }
                s.Outline.Style = estiloAtual;
            }
            catch { }

            // Errors in the fallback are swallowed, so only this re-check decides the returned
            // result.
            bool aceito = estilo == 2 ? !Tracejada(s) : Tracejada(s);
            if (!aceito) Log.Info("traço: o CorelDRAW não aceitou o estilo " + estilo);
            return aceito;
        }
    }
}
