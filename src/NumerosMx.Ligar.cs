/*
 * Renders a live preview of the typed digits from per-style SVG files, wires the tool's window
 * controls, and finds which digit styles exist on disk. Ligar parses the window XAML once and
 * caches it, so later calls reuse it. AoAbrir seeds the numbers folder from the plugin's bundled
 * copies, redraws, and subscribes to selection changes, which AoFechar removes again. Previa reads
 * the estilo field as a folder under Pastas.Numeros and looks for one SVG per digit there.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace BriveVo
{
    internal sealed partial class NumerosMx : Ferramenta
    {
        void Previa()
        {
            try
            {
                // Keeps only digit characters, so "a1-2 " becomes "12"; a null Text counts as
                // empty.
                string t = new string(((string)El("tbNum").Text ?? "")
                    .Where(char.IsDigit).ToArray());
                // With no digits or no chosen style there are no files to look up, so a hint is
                // shown instead.
                if (t.Length == 0 || estilo.Length == 0)
                {
                    El("previa").Content = Ui.Parse(
                        @"<TextBlock xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Text='Digite o número.' Foreground='{DynamicResource CorSuave}' FontSize='13'/>");
                    return;
                }
                string dir = Path.Combine(Pastas.Numeros, estilo);
                // DownOnly lets a long number shrink to fit the 150 height but never enlarges
                // short ones.
                var sb = new StringBuilder(
                    @"<Viewbox xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Stretch='Uniform' StretchDirection='DownOnly' MaxHeight='150'><StackPanel Orientation='Horizontal'>");
                foreach (char c in t)
                {
                    string arq = Path.Combine(dir, c + ".svg");
                    // A missing or empty digit file is skipped silently, so "123" with no 2.svg
                    // previews as "13".
                    if (!File.Exists(arq)) continue;
                    var d = Svg.Arquivo(arq);
                    if (d.Vazio) continue;
                    // Width-to-height ratio of the drawing; the floor avoids dividing by zero on a
                    // flat drawing. A 50 by 100 drawing gives 0.5, so it is drawn at 70 by 140.
                    double rw = (d.X1 - d.X0) / Math.Max(0.000001, d.Y1 - d.Y0);
                    sb.Append("<Border Margin='3,0'>" + d.Xaml(140 * rw, 140, "escuro") + "</Border>");
                }
                sb.Append("</StackPanel></Viewbox>");
                El("previa").Content = Ui.Parse(sb.ToString());
            }
            catch (Exception ex) { Log.Erro("previa numero", ex); }
        }

        protected override void Ligar()
        {
            Clique("btJanela", delegate { AbrirJanela(); Semear(); Desenhar(); });
            // Handlers below are attached only when the content is first built, so reopening does
            // not attach them twice.
            if (conteudo != null) { Raiz = conteudo; return; }
            conteudo = Ui.Parse(JanelaXaml());
            Raiz = conteudo;
            Comuns.Ligar(conteudo);

            El("tbNum").TextChanged += new TextChangedEventHandler(delegate { Ui.Seguro("previa", Previa); });
            grade.CorMiniatura = null;
            grade.AoClicar = delegate { Desenhar(); };
            grade.AoDuplo = delegate (Grade.Item it)
            {
                // The number is taken as the text after the first '|' in the item key.
                El("tbNum").Text = it.Chave.Split('|')[1];
                Inserir(false);
            };

            Clique("btNovo", SalvarEstilo);
            Clique("btInserir", delegate { Inserir(false); });
            Clique("btAtualizar", delegate { Inserir(true); });
        }

        public override void AoAbrir()
        {
            AbrirJanela();
            Semear();
            Desenhar();
            // The ligado flag keeps the selection handler from being added twice and tells
            // AoFechar whether to remove it.
            if (!ligado) { Painel.Corel.SelecaoMudou += AoMudarSelecao; ligado = true; }
            CoresSelecao();
            CatalogoSite.Sincronizar("numero", () =>
                Ui.Seguro("numeros-site", () => Desenhar()));
        }

        public override void AoFechar()
        {
            if (ligado) { Painel.Corel.SelecaoMudou -= AoMudarSelecao; ligado = false; }
        }

        void AoMudarSelecao()
        {
            // Colors are refreshed only while the window is visible; any error here is ignored.
            try { if (Raiz.IsVisible) Ui.Seguro("cores", CoresSelecao); } catch { }
        }

        // ------------------------------------------------------------- dados

        void Semear()
        {
            try
            {
                string dest = Pastas.Numeros;
                string marca = Path.Combine(dest, ".rastro_num_v2");
                string src = Path.Combine(Pastas.Plugin, "numeros_base");
                // The marker file makes seeding run once; it needs the bundled folder to exist.
                if (!Directory.Exists(src) || File.Exists(marca)) return;
                foreach (string arq in Directory.GetFiles(src, "*.svg", SearchOption.AllDirectories))
                {
                    // Path relative to the bundled folder, reused under the destination to keep
                    // subfolders.
                    string rel = arq.Substring(src.Length).TrimStart('\\', '/');
                    string destino = Path.Combine(dest, rel);
                    Pastas.Criar(Path.GetDirectoryName(destino));
                    // Existing user files are never overwritten.
                    if (!File.Exists(destino)) File.Copy(arq, destino);
                }
                File.WriteAllText(marca, "1");
            }
            catch (Exception ex) { Log.Erro("semear numeros", ex); }
        }

        /// <summary>
        /// Reports whether a relative folder exists in the bundled base; any error counts as false.
        /// </summary>
        static bool DoPlugin(string rel)
        {
            try { return Directory.Exists(Path.Combine(Pastas.Plugin, "numeros_base", rel)); }
            catch { return false; }
        }

        /// <summary>
        /// A folder counts as a style if any of 0.svg to 9.svg is present.
        /// </summary>
        static bool TemDigitos(string d)
        {
            for (int i = 0; i <= 9; i++)
                if (File.Exists(Path.Combine(d, i + ".svg"))) return true;
            return false;
        }

        static System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.List<string>> Colecoes()
        {
            var r = new System.Collections.Generic.SortedDictionary<string,
                System.Collections.Generic.List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string col in Directory.GetDirectories(Pastas.Numeros))
            {
                var lista = new System.Collections.Generic.List<string>();
                // An empty name means the collection folder itself holds digits.
                if (TemDigitos(col)) lista.Add("");
                foreach (string est in Directory.GetDirectories(col))
                    if (TemDigitos(est)) lista.Add(Path.GetFileName(est));
                if (lista.Count == 0) continue;
                // "Normal" comes first, then case-insensitive order: "b", "Normal", "A" becomes
                // "Normal", "A", "b".
                lista = lista.OrderBy(x => x.Equals("Normal", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                             .ThenBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
                r[Path.GetFileName(col)] = lista;
            }
            return r;
        }
    }
}
