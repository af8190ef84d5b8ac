/*
 * Rebuilds the whole logo browser on every call. It regenerates the collection, letter and style
 * chip rows from XAML, wires each chip back to Desenhar, then filters the grid and fills the info
 * line. Filter state lives in the fields chip, letra and estilo plus the search box text. Each
 * handler changes one of them and calls Desenhar again, so the view is always redrawn from current
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveVo
{
    /// <summary>
    /// Acervo de logos: coleções, filtros por coleção e por letra, grade de logos.
    /// </summary>
    internal sealed partial class LogoMx : Ferramenta
    {
        private void Desenhar()
        {
            var cols = Colecoes();
            int totalLogos = cols.Values.Sum(v => v.Count);
            var nomes = new List<string> { "Todos" };
            // "Recentes" is offered only while at least one recent entry exists.
            if (Recentes().Count > 0) nomes.Add("Recentes");
            nomes.AddRange(cols.Keys);
            if (!nomes.Contains(chip)) chip = "Todos";
            Func<string, int> cont = n => n == "Todos" ? totalLogos
                                : n == "Recentes" ? Recentes().Count
                                : cols.ContainsKey(n) ? cols[n].Count : 0;
            var labels = nomes.Select(n => n + " (" + cont(n) + ")").ToArray();
            dynamic chips = Ui.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                                 "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
                Xb.Chips("chipsLogo", "k", labels, nomes.IndexOf(chip)) + "</ContentControl>");
            for (int i = 0; i < nomes.Count; i++)
            {
                var nome = nomes[i];
                var b = Ui.Achar(chips, "k" + i);
                // Hooked to both Checked and Click so re-clicking the selected chip also runs. The
                // guard lets that re-click clear a typed search, while a repeat with an empty
                // search box does nothing.
                RoutedEventHandler aoMarcar = (o, e) =>
                {
                    Ui.Seguro("chip", () =>
                    {
                        bool rascunho = ((string)El("tbBusca").Text ?? "").Length > 0;
                        // Changing collection resets the letter to "Todas" and clears the search
                        // before redrawing.
                        if (chip != nome || rascunho) { chip = nome; letra = "Todas"; LimparBusca(); Desenhar(); }
                    });
                };
                b.Checked += aoMarcar;
                b.Click += aoMarcar;
            }
            El("chips").Content = chips;
            for (int i = 0; i < nomes.Count; i++)
            {
                var nome = nomes[i];
                // Deletable collections get a context menu that first selects that collection and
                // redraws, then calls PedirExclusao.
                if (PodeExcluir(nome))
                {
                    object alvo = Ui.Achar(chips, "k" + i);
                    Ui.Menu(alvo, new List<System.Tuple<string, string, Action, bool>>
                    {
                        System.Tuple.Create("Excluir coleção", "lixeira", (Action)(() => { chip = nome; Desenhar(); PedirExclusao(); }), true)
                    });
                }
            }
            // Same fallback as chip, for letters.
            if (!Letras.Contains(letra)) letra = "Todas";
            dynamic azs = Ui.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                               "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
                Xb.Chips("azLogo", "az", Letras, Array.IndexOf(Letras, letra)) + "</ContentControl>");
            for (int i = 0; i < Letras.Length; i++)
            {
                var l = Letras[i];
                var b = Ui.Achar(azs, "az" + i);
                // Only Checked is wired here, and the handler redraws only when the letter
                // actually changes.
                b.Checked += new RoutedEventHandler((o, e) => Ui.Seguro("az", () => { if (letra != l) { letra = l; Desenhar(); } }));
            }
            El("az").Content = azs;
            dynamic estilos = Ui.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                                   "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
                Xb.Chips("estLogo", "est", new[] { "Original", "Cor única" }, Array.IndexOf(Estilos_, estilo)) + "</ContentControl>");
            for (int i = 0; i < Estilos_.Length; i++)
            {
                var e = Estilos_[i];
                var b = Ui.Achar(estilos, "est" + i);
                b.Checked += new RoutedEventHandler((o, ev) => Ui.Seguro("estilo", () =>
                {
                    if (estilo != e) { estilo = e; letra = "Todas"; Desenhar(); }
                }));
            }
            El("corsel").Content = estilos;
            grade.Quadrado = true;
            grade.Tam = 132;
            string busca = ((string)El("tbBusca").Text ?? "").Trim();
            // An item passes when its name contains the search ignoring case, fits the letter, and
            // Mono matches the style: "unica" keeps only Mono items, any other style only non-Mono
            // ones.
            Func<Grade.Item, bool> passa = it =>
                (busca.Length == 0 || it.Nome.IndexOf(busca, StringComparison.OrdinalIgnoreCase) >= 0) &&
                NaLetra(it.Nome) && Mono(it.Arquivo) == (estilo == "unica");

            var secoes = new List<Grade.Secao>();
            // Recent entries resolve through Achar; unresolved (null) ones are dropped into one
            // untitled section.
            if (chip == "Recentes")
                secoes.Add(new Grade.Secao
                {
                    Itens = Recentes().Select(f => Achar(f)).Where(x => x != null && passa(x)).ToList()
                });
            else
                foreach (var kv in cols)
                    if (chip == "Todos" || chip == kv.Key)
                        secoes.Add(new Grade.Secao
                        {
                            Titulo = chip == "Todos" && kv.Value.Any(passa) ? kv.Key : null,
                            Itens = kv.Value.Where(passa).ToList()
                        });

            int mostrando = secoes.Sum(s => s.Itens.Count);
            // With truncado true the info line always ends in the shown count, e.g. "2 coleções ·
            // 12 logos · mostrando 5".
            bool truncado = true;
            El("txInfo").Text = cols.Count + (cols.Count == 1 ? " coleção · " : " coleções · ")
                              + totalLogos + " logos" + (truncado ? " · mostrando " + mostrando : "");
            // Empty message: Original style with no search or letter filter gets the coming-soon
            // note, any active filter gets the no-match note, otherwise the save instructions.
            El("grade").Content = grade.Montar(secoes, estilo == "original" && mostrando == 0 && busca.Length == 0 && letra == "Todas"
                ? "Os logos coloridos (Original) chegam em breve. Por enquanto, use Cor única."
                : busca.Length > 0 || letra != "Todas" ? "Nenhum logo com esse filtro."
                : "Nenhum logo aqui. Selecione um vetor no CorelDRAW e use SALVAR LOGO.");
        }
    }
}
