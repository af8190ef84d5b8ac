/*
 * Builds the project's colour list in cores by feeding every leaf of each visible shape, on the
 * visible layers of the pages and master page, to a Leitor. ListarProjeto pumps progress as it
 * goes so the UI keeps updating. A generation counter lets a newer call abandon an older scan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class TrocarCores : Ferramenta
    {
        private void ListarProjeto()
        {
            // After each pump, a mismatch means a newer call started, so this one returns without
            // setting cores, lendo or calling Concluir.
            int minha = ++geracao;
            PararLeitura();
            lendo = true;
            Carregando();
            Progresso.Bombear();
            Leitor leitor = new Leitor();
            DateTime inicio = DateTime.Now;
            try
            {
                // Despite the name, these are layers, not pages.
                List<object> paginas = Camadas();
                int total = 0;
                foreach (dynamic pg in paginas)
                {
                    // The total only scales the progress bar; layers whose count fails add
                    // nothing.
                    try { total += (int)pg.Shapes.Count; } catch { }
                }
                int itens = 0, objetos = 0;
                DateTime ultimo = DateTime.Now;
                bool visiveis = true;
                CultureInfo br = new CultureInfo("pt-BR");
                foreach (dynamic pg in paginas)
                {
                    foreach (dynamic sp in pg.Shapes)
                    {
                        itens++;
                        if (visiveis)
                        {
                            // Once reading Visible throws, checks stop and every later shape is
                            // read.
                            try { if (!(bool)sp.Visible) continue; } catch { visiveis = false; }
                        }
                        List<object> folhas = new List<object>();
                        Cdr.Folhas(sp, folhas);
                        foreach (dynamic f in folhas) { leitor.Folha(f); objetos++; }
                        // Refreshes at most about every 60 ms; e.g. 500 of 2,000 shapes gives a
                        // bar 125 wide.
                        if ((DateTime.Now - ultimo).TotalMilliseconds > 60)
                        {
                            ultimo = DateTime.Now;
                            try
                            {
                                txCarga.Text = "Identificando cores do projeto… " + objetos.ToString("N0", br) + " objetos";
                                barCarga.Width = 250.0 * itens / Math.Max(1, total);
                            }
                            catch { }
                            Progresso.Bombear();
                            if (minha != geracao) return;
                        }
                    }
                }
                cores = leitor.Lista;
                Log.Info("trocar cores: projeto " + objetos + " objetos, " + cores.Count + " cores, "
                    + (int)(DateTime.Now - inicio).TotalMilliseconds + " ms");
            }
            catch (Exception ex)
            {
                // A superseded scan's error is not logged.
                if (minha != geracao) return;
                Log.Erro("trocar cores: projeto", ex);
                // Keeps the colours collected before the failure.
                cores = leitor.Lista;
            }
            lendo = false;
            Concluir();
        }

        private void PararLeitura()
        {
        }

        // Camadas visíveis das páginas (exceto as de prova de cor) e da página mestra.
        private static List<object> Camadas()
        {
            List<object> l = new List<object>();
            foreach (dynamic pg in Cdr.Doc.Pages)
            {
                string nome = "";
                try { nome = (string)pg.Name; } catch { }
                // Pages whose name can't be read keep "" and are included.
                if (nome.StartsWith("Prova de cor")) continue;
                foreach (dynamic cam in pg.Layers)
                {
                    if (CamadaVisivel(cam)) l.Add(cam);
                }
            }
            // A failing master page still lets the pages' layers be returned.
            try
            {
                foreach (dynamic cam in Cdr.Doc.MasterPage.Layers)
                {
                    if (CamadaVisivel(cam)) l.Add(cam);
                }
            }
            catch { }
            return l;
        }
    }
}
