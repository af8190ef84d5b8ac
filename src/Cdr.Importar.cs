using System;
using System.Collections.Generic;

namespace BriveVo
{
    /// <summary>Automação do CorelDRAW (COM, CorelDRAW.Application).</summary>
    static partial class Cdr
    {
        /// <summary>
        /// Importa o arquivo para a camada atual e deixa só o que entrou selecionado.
        /// </summary>
        public static dynamic Importar(string arq, bool aceitarBitmap = false)
        {
            dynamic doc = ExigirDoc();

            // Made active so that App.ActiveSelectionRange below reads this document's selection.
            try { doc.Activate(); } catch { }
            dynamic camada = doc.ActiveLayer;
            try
            {
                // Se a camada ativa for especial ou travada, usa a camada ativa da página.
                if (camada == null || camada.IsSpecialLayer || !(bool)camada.Editable)
                    camada = doc.ActivePage.ActiveLayer;
            }
            catch { }

            // Cleared first so the selection after the import holds only the imported shapes.
            doc.ClearSelection();
            // Shape IDs before the import; if the selection comes back empty, any shape not in
            // this set counts as new. If listing fails, the set stays empty and every shape on the
            // layer counts as new.
            var idsAntes = new HashSet<int>();
            try
            {
                foreach (dynamic s in camada.Shapes)
                    idsAntes.Add((int)s.StaticID);
            }
            catch { }

            // SVG: tenta primeiro o desenho por caminhos. Se ele trouxer alguma coisa, pronto.
            // Se não, cai no filtro de importação.
            bool ehSvg = arq.EndsWith(".svg", StringComparison.OrdinalIgnoreCase);
            if (ehSvg)
            {
                try
                {
                    dynamic d = DesenharSvg(camada, arq, 100);
                    // Null means the path drawing produced nothing, so the import filters are
                    // tried next.
                    if (d != null)
                    {
                        try { doc.ClearSelection(); d.CreateSelection(); } catch { }
                        return d;
                    }
                }
                catch (Exception e) { Log.Erro("importar (desenhar svg)", e); }
            }

            // Para SVG, pede o filtro 1345; para o resto, deixa o Corel escolher.
            bool ok = false;
            try
            {
                dynamic fr = ehSvg ? camada.ImportEx(arq, 1345) : camada.ImportEx(arq);
                // A null filter counts as a failure, and the next path is tried.
                if (fr != null) { fr.Finish(); ok = true; }
            }
            catch (Exception e) { Log.Erro("importar (ImportEx)", e); }

            if (!ok)
            {
                try
                {
                    if (ehSvg) camada.Import(arq, 1345);
                    else camada.Import(arq);
                    ok = true;
                }
                catch (Exception e) { Log.Erro("importar (filtro)", e); }
            }

            // Last attempt, without a filter code, for SVG too.
            if (!ok)
            {
                try { camada.Import(arq); ok = true; }
                catch (Exception e) { Log.Erro("importar", e); }
            }

            // O que entrou: a seleção atual ou, se ela estiver vazia, os shapes novos da camada.
            dynamic sel = App.CreateShapeRange();
            try
            {
                foreach (dynamic o in App.ActiveSelectionRange)
                    sel.Add(o);
            }
            catch { }
            if ((int)sel.Count == 0)
            {
                try
                {
                    foreach (dynamic o in camada.Shapes)
                    {
                        if (!idsAntes.Contains((int)o.StaticID))
                            sel.Add(o);
                    }
                }
                catch { }
            }

            if ((int)sel.Count == 0 & ehSvg)
            {
                // Nada veio pelo filtro: abre o SVG como documento e copia os shapes da
                // página ativa para a camada.
                Log.Info("importar: filtro nao trouxe nada, abrindo o SVG para copiar");
                dynamic svgDoc = null;
                try
                {
                    svgDoc = App.OpenDocument(arq);
                    if (svgDoc != null)
                    {
                        // The copies land in the target layer; the originals close with the SVG
                        // document.
                        foreach (dynamic o in svgDoc.ActivePage.Shapes)
                            sel.Add(o.CopyToLayer(camada));
                    }
                }
                catch (Exception e) { Log.Erro("importar (abrir svg)", e); }
                finally
                {
                    if (svgDoc != null)
                    {
                        // Marked clean so closing the opened SVG does not ask to save it.
                        try { svgDoc.Dirty = false; } catch { }
                        try { svgDoc.Close(); }
                        catch (Exception e) { Log.Erro("fechar svg", e); }
                    }
                    // Opening the SVG made it the active document, so the target document is
                    // activated again.
                    try { doc.Activate(); } catch { }
                }
            }

            if ((int)sel.Count == 0)
                return null;

            // Vários objetos trazidos: agrupa e devolve o grupo. Um só: devolve ele mesmo.
            dynamic g = (int)sel.Count <= 1 ? Item(sel, 1) : sel.Group();
            try { doc.ClearSelection(); g.CreateSelection(); } catch { }
            return g;
        }
    }
}
