/*
 * Rebuilds the number-style picker from the collections returned by Colecoes. It first settles
 * which collection and subcollection are open and derives the style key from them. It then fills
 * the collection chips, the subcollection chips and a grid of digit thumbnails. Chip handlers
 * change the selection and call Desenhar again, so each click redraws the whole panel from the
 * current fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    // Trocar Números: estilos de algarismos organizados em coleções (subpastas de "Numeros")
    // e, dentro delas, os estilos. Um estilo é a pasta com os dez arquivos 0.svg a 9.svg.
    sealed partial class NumerosMx : Ferramenta
    {
        string colecao;                      // coleção aberta no momento

        // Desenha as coleções (chips), as subcoleções e as miniaturas dos dígitos.
        void Desenhar()
        {
            var dados = Colecoes();
            // Selection repair runs in order: an empty collection takes ColecaoInicial or the
            // first key, and an unknown one takes the first key. Then a sub not listed under it
            // takes its first entry, so a removed folder never leaves a dangling selection.
            if (string.IsNullOrEmpty(colecao))
                colecao = dados.ContainsKey(ColecaoInicial)
                    ? ColecaoInicial : dados.Keys.FirstOrDefault() ?? "";
            if (colecao.Length > 0 && !dados.ContainsKey(colecao))
                colecao = dados.Keys.FirstOrDefault() ?? "";
            var subs = colecao.Length > 0 && dados.ContainsKey(colecao)
                ? dados[colecao] : new List<string>();
            if (!subs.Contains(sub))
                sub = subs.FirstOrDefault() ?? "";
            // The style key is a path relative to Pastas.Numeros; for example, collection
            // "Romanos" with sub "Fino" gives "Romanos\Fino" on Windows. Without a sub, the
            // collection folder itself is the style.
            var chaveNova = colecao.Length == 0 ? "" : sub.Length == 0 ? colecao : Path.Combine(colecao, sub);
            // Only a real change of style clears troca and atualOrig, so redraws caused by other
            // clicks keep the pending digit swaps.
            if (chaveNova != estilo)
            { estilo = chaveNova; troca.Clear(); atualOrig.Clear(); }
            var nomes = dados.Keys.ToList();
            if (nomes.Count == 0)
            {
                El("colecoes").Content = Ui.Parse("<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Text='Nenhum estilo. Selecione os dígitos 0 a 9 no CorelDRAW e clique em Salvar estilo.' Foreground='{DynamicResource CorSuave}' FontSize='12.5' TextWrapping='Wrap'/>");
            }
            else
            {
                // The checked chip index comes from IndexOf and is clamped to 0 when the
                // collection is not in the list.
                dynamic coletoras = Ui.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" + Xb.Chips("chipsNumCol", "c", nomes.ToArray(), Math.Max(0, nomes.IndexOf(colecao))) + "</ContentControl>");
                for (int i = 0; i < nomes.Count; i++)
                {
                    // The name is copied into a loop-scoped local so that each handler and menu
                    // action captures its own name rather than the shared counter.
                    string n = nomes[i];
                    object ch = Ui.Achar(coletoras, "c" + i);
                    ((dynamic)ch).Checked += new RoutedEventHandler(delegate(object o, RoutedEventArgs e) {
                        Ui.Seguro("colecao", delegate {
                            // The comparison skips a redraw when the open collection is checked
                            // again. Switching clears sub so the new collection's first entry gets
                            // picked.
                            if (colecao != n) { colecao = n; sub = ""; Desenhar(); }
                        });
                    });
                    // Collections for which DoPlugin returns true get no context menu, so they
                    // cannot be deleted from here.
                    if (!DoPlugin(n)) Ui.Menu(ch, new List<Tuple<string, string, Action, bool>> {
                        Tuple.Create("Excluir coleção", "lixeira", (Action)delegate { Excluir(n, null); }, true) });
                }
                El("colecoes").Content = coletoras;
            }
            // Subcoleções da coleção aberta, antes dos dígitos.
            var fontes = subs.Where(x => x.Length > 0).ToList();
            // Empty sub names are filtered out before this, so a collection whose only entry is ""
            // shows no subcollection row.
            El("rtEstilo").Visibility = fontes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            El("chipsSub").Visibility = fontes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (fontes.Count > 0)
            {
                dynamic cf = Ui.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" + Xb.Chips("chipsNumSub", "s", fontes.ToArray(), Math.Max(0, fontes.IndexOf(sub))) + "</ContentControl>");
                for (int k = 0; k < fontes.Count; k++)
                {
                    string f = fontes[k];
                    object ch = Ui.Achar(cf, "s" + k);
                    ((dynamic)ch).Checked += new RoutedEventHandler(delegate(object o, RoutedEventArgs e) {
                        Ui.Seguro("subcolecao", delegate {
                            if (sub != f) { sub = f; Desenhar(); }
                        });
                    });
                    if (!DoPlugin(Path.Combine(colecao, f)))
                    {
                        // colecao is copied because a later click can change it before this menu
                        // action runs.
                        string col = colecao;
                        Ui.Menu(ch, new List<Tuple<string, string, Action, bool>> {
                            Tuple.Create("Substituir pela seleção", "atualizar", (Action)delegate { Substituir(col, f); }, false),
                            Tuple.Create("Excluir estilo", "lixeira", (Action)delegate { Excluir(col, f); }, true) });
                    }
                }
                El("chipsSub").Content = cf;
            }
            else El("chipsSub").Content = null;
            // Miniaturas dos dígitos do estilo.
            var secoes = new List<Grade.Secao>();
            var sec = new Grade.Secao();
            if (estilo.Length > 0)
            {
                string pasta = Path.Combine(Pastas.Numeros, estilo);
                // Only the files among 0.svg to 9.svg that exist become items, so a partial style
                // shows fewer thumbnails. Each key joins style and digit with a bar, for example
                // "Romanos|7".
                for (int d = 0; d <= 9; d++)
                {
                    string arq = Path.Combine(pasta, d + ".svg");
                    if (File.Exists(arq)) sec.Itens.Add(new Grade.Item { Chave = estilo + "|" + d, Nome = d.ToString(), Arquivo = arq });
                }
            }
            secoes.Add(sec);
            El("gradeDig").Content = grade.Montar(secoes, "Sem dígitos.");
            El("txEstilo").Text = estilo.Length == 0 ? ""
                : ((sub.Length > 0 ? colecao + " · " + sub : colecao) + " · clique duplo num dígito insere ele");
            // The preview is refreshed last, after the fields hold the final selection.
            Previa();
        }
    }
}
