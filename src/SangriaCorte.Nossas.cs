/*
 * Collects the shapes named as cut line or bleed from the current selection, or from the whole
 * active page when nothing is selected, searching inside nested shapes, then passes them to a
 * callback; finding none raises a warning instead.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
    /// <summary>
    /// Equipamentos do BriveVo: Linha de Corte e Sangria.
    /// </summary>
    internal sealed partial class SangriaCorte : Ferramenta
    {

        // ---------------------------------------------------------------
        // SELEÇÃO
        // ---------------------------------------------------------------

        private void Nossas(Action<List<object>> fazer)
        {
            Cdr.ExigirDoc();
            List<object> sel = new List<object>();
            List<object> selNativa = Cdr.Selecao();
            if (selNativa.Count == 0)
                foreach (dynamic p in Cdr.App.ActivePage.Shapes) selNativa.Add(p);
            foreach (dynamic s in selNativa)
            {
                ColetarNossas(s, NomeCorte, sel);
                ColetarNossas(s, NomeSangria, sel);
            }
            if (sel.Count == 0)
                throw new AvisoException("Nenhuma linha de corte ou sangria do BriveVo encontrada.");
            // The callback only runs with a non-empty list.
            fazer(sel);
        }

        private static void ColetarNossas(dynamic s, string nome, List<object> l)
        {
            // An error while reading a shape is swallowed, so that shape and everything under it
            // are skipped while earlier matches stay in the list.
            try
            {
                // A matching shape is added without searching its children.
                if (s.Name == nome) { l.Add(s); return; }
                if (s.Type == 7)
                {
                    foreach (dynamic f in s.Shapes)
                        ColetarNossas(f, nome, l);
                }
            }
            catch { }
        }
    }
}
