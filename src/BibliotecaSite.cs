/*
 * Shows the account's library for one sidebar category in its own WPF window, fetches every
 * missing file and opens it in the host drawing program. The catalog of categories, items and
 * brands is fetched from the site API by CarregarAsync and turned into static lists by Converter.
 * Those lists are cached in biblioteca.json and shared by every tab instance, and Desenhar
 * rebuilds the grid or list from them on each change of tab, brand, search or view. Clicking an
 * item fetches its file groups (coverages) once into the shared arquivos cache. Opening an item
 * may first ask which group to use, then downloads its CDR file into a per-category folder tree,
 * records it in baixados.json and opens it. ConferirAtualizados compares those records with the
 * catalog timestamps to report items that have a newer version on the site.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    // Cada aba da sidebar é uma destas: mostra os itens que a conta já tem, baixa os
    // que faltam e joga no CorelDRAW. O catálogo e os links vêm do site (/api/plugin),
    // já cruzados com a conta do cliente — aqui não existe lista nenhuma fixa.
    internal sealed class BibliotecaSite : Ferramenta
    {
        private const string LojaSite = "https://www.dordeto.com.br";
        /// <summary>
        /// Filled only by Converter, from the catalog or the disk cache; Desenhar uses a category's
        /// Total to decide whether the tab counts as empty even when no item of it is in the list.
        /// </summary>
        private static List<Cat> cats;      // categorias e contagens (para saber se a aba está vazia)
        /// <summary>
        /// Shared by every tab instance; null means no catalog has been read yet, which makes
        /// Desenhar show the "loading" placeholder. Esquecer sets it back to null.
        /// </summary>
        private static List<Item> itens;    // itens já decididos na hora
        /// <summary>
        /// While this task is unfinished, PreCarregar hands it back instead of starting a second
        /// request.
        /// </summary>
        private static Task carregando;     // uma única chamada ao /api/plugin por vez

        /// <summary>
        /// Category key of this tab: matched against Item.Categoria and Cat.Chave, and used to look
        /// up its row in Botoes.
        /// </summary>
        private readonly string chave;
        /// <summary>
        /// Reset by Desenhar to the first tab the site sends whenever it is null or no longer among
        /// that category's tabs.
        /// </summary>
        private string aba;         // aba de tipo escolhida dentro da categoria
        /// <summary>
        /// Highlighting compares it by Id; BuscarArquivos compares it by reference to decide
        /// whether to redraw the detail column.
        /// </summary>
        private Item sel;           // item clicado (fica marcado)
        /// <summary>
        /// While set, AbrirAsync returns at once and DesenharSelecao keeps the open button
        /// disabled.
        /// </summary>
        private bool ocupado;       // um download por vez
        /// <summary>
        /// Item id of the last single click, used with quandoClique to turn two clicks on one card
        /// within 500 ms into a double click.
        /// </summary>
        private string ultimoClique;
        private DateTime quandoClique = DateTime.MinValue;
        /// <summary>
        /// Created on the first AbrirJanela call and never recreated; its Closing handler only
        /// hides it.
        /// </summary>
        private dynamic janela;     // janela própria da biblioteca (fechar só esconde)
        /// <summary>
        /// Built once in Ligar and used both as the panel root and as the window content;
        /// AbrirJanela detaches it from its former parent before moving it.
        /// </summary>
        private dynamic conteudo;   // conteúdo montado uma vez e reaproveitado
        /// <summary>
        /// Stored already passed through Sem, so it is compared with Sem(i.Marca) and never with
        /// the raw brand text.
        /// </summary>
        private string marca;       // marca escolhida na lateral (sem acento, minúscula)
        /// <summary>
        /// When set, overrides the default site for every library request and download.
        /// </summary>
        internal static string SiteBibliotecaTeste;
        /// <summary>
        /// Reads the test override when it is not null, otherwise WixConta.SitePadrao; the setter
        /// writes the override.
        /// </summary>
        internal static string SiteBiblioteca { get => SiteBibliotecaTeste ?? WixConta.SitePadrao; set => SiteBibliotecaTeste = value; }
        // Registra no log, uma vez por execução, qual site a biblioteca usa.
        private static bool siteLogado;
        // Botões da sidebar: chave, rótulo, ícone, pasta (dentro da Biblioteca), texto do link e o link da loja.
        private static readonly string[][] Botoes =
        {
            new[] { "moldes-mx", "Moldes", "moldes_mx", "Moldes", "Mais moldes", "https://www.dordeto.com.br/moldes" },
            new[] { "mockup-mx", "Mockups", "mockup_mx", "Mockups", "Mais mockups", "https://www.dordeto.com.br/mockups" },
            new[] { "replica-mx", "Designs", "replica_mx", "Design", "Mais designs", "https://www.dordeto.com.br/designs" },
            new[] { "replica-faixas", "Faixa Moto", "replica_faixas", "Faixas", "Mais faixas de moto", "https://www.dordeto.com.br/faixas" },
            new[] { "faixas-carro", "Faixa Carro", "faixas_carro", "Faixas Carro", "Mais faixas de carro", "https://www.dordeto.com.br/faixas-de-carro" },
            new[] { "vetores-mx", "Vetores MX", "vetores_mx", "Vetores", "Mais vetores", null },
        };
        /// <summary>
        /// Both the normalized name and the normalized key of a brand point to the same Marca, so
        /// either spelling finds its icon; Converter replaces the whole dictionary.
        /// </summary>
        private static Dictionary<string, Marca> marcasSite = new Dictionary<string, Marca>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// AoAbrir refetches when this is more than 10 minutes old; the refresh button and Esquecer
        /// set it back to MinValue to force a fetch.
        /// </summary>
        private static DateTime lidoEm = DateTime.MinValue; // quando buscou no site — para não refazer à toa

        /// <summary>
        /// An unknown key gets a fallback row that repeats the key as label, uses the vetores_mx
        /// icon, the "Outros" folder and no store link, e.g. Botao("xyz")[1] is "xyz".
        /// </summary>
        private static string[] Botao(string c) => Botoes.FirstOrDefault(b => b[0] == c) ?? new[] { c, c, "vetores_mx", "Outros", "Mais na loja", null };
        /// <summary>
        /// The tab title is column 1 of the category's Botoes row.
        /// </summary>
        public override string Titulo => Botao(chave)[1];

        /// <summary>
        /// The key chooses the Botoes row, the items shown and the download folder for this tab.
        /// </summary>
        public BibliotecaSite(string chave) { this.chave = chave; }

        // ----- conteúdo do painel ------------------------------------------

        // A Biblioteca é uma janela própria: o painel só traz o botão que a abre.
        protected override string Corpo => Xb.Cartao(
            "<StackPanel>"
          + "<TextBlock Text='" + Ui.Esc(Botao(chave)[1]) + " abre numa janela, com filtro por marca.' FontSize='12.5' FontWeight='Medium' TextWrapping='Wrap'/>"
          + Xb.Linha(12, new[] { Xb.Bt("btJanela", "Abrir janela", "pri", Botao(chave)[2], null, true) })
          + "</StackPanel>", null, "14", "0");


        // O conteúdo da janela é montado uma vez e guardado: fechar só esconde, então
        // os downloads em andamento e a busca continuam no ponto em que estavam.
        private static string ArqCache => Path.Combine(Pastas.Dados, "biblioteca.json");
        /// <summary>
        /// Any saved value other than "lista" draws the grid.
        /// </summary>
        private string vista = Config.Ler("bib_vista", "grade");
        /// <summary>
        /// Map keyed "itemId|groupId|format" to a record holding caminho, data, atualizado, nome
        /// and grupo of each finished download.
        /// </summary>
        private static string ArqBaixados => Path.Combine(Pastas.Dados, "baixados.json");
        /// <summary>
        /// Item id to its file groups. The lock on this dictionary also guards buscando and
        /// erroArquivos. Converter and Esquecer clear it.
        /// </summary>
        private static readonly Dictionary<string, List<Opc>> arquivos = new Dictionary<string, List<Opc>>();
        /// <summary>
        /// Item id to the group fetch still running, so concurrent callers await the same task.
        /// </summary>
        private static readonly Dictionary<string, Task<List<Opc>>> buscando = new Dictionary<string, Task<List<Opc>>>();
        /// <summary>
        /// Item id to the message Falha produced on the last failed group fetch; GarantirArquivos
        /// removes it when a new fetch starts.
        /// </summary>
        private static readonly Dictionary<string, string> erroArquivos = new Dictionary<string, string>();
        /// <summary>
        /// Item id to the baseline "atualizado" stamp written the first time a downloaded item is
        /// checked.
        /// </summary>
        private static string ArqBase => Path.Combine(Pastas.Dados, "biblioteca_base.json");
        /// <summary>
        /// Item id to the highest "atualizado" stamp the user has already dismissed.
        /// </summary>
        private static string ArqAvisados => Path.Combine(Pastas.Dados, "biblioteca_avisados.json");
        /// <summary>
        /// Rebuilt on every ConferirAtualizados pass and emptied by DispensarAtualizados.
        /// </summary>
        internal static List<Item> Atualizados = new List<Item>();
        /// <summary>
        /// Raised through the UI helpers after the list of updated items is rebuilt or dismissed.
        /// </summary>
        internal static event System.Action NovidadesMudou;
        // Resposta sem JSON: renova o token e tenta de novo (trocável nos testes).
        internal static Action RenovarToken = () => ContaFerramenta.Wix.Renovar();
        /// <summary>
        /// Paths of SVG brand icons whose download has started; IconeMarca checks the file on disk
        /// first and adds the path here only before starting a download.
        /// </summary>
        private static readonly HashSet<string> baixandoIcone = new HashSet<string>();
        // Último formato escolhido por produto (nesta execução): abrir de novo o que já
        // está na pasta, sem perguntar outra vez.
        private static readonly Dictionary<string, string> ultimoGrupo = new Dictionary<string, string>();
        // Escolha da cobertura — trocável nos testes, que rodam fora do CorelDRAW
        internal static Func<string, IList<string>, int, int> Escolha =
            (produto, nomes, ini) => Dialogo.EscolherCobertura(produto, nomes, ini, out int e) ? e : -1;

        /// <summary>
        /// Category as sent by the catalog: key, display name, item total and the per-tab counts.
        /// </summary>
        private sealed class Cat
        {
            public string Chave, Nome;
            public int Total;
            /// <summary>
            /// Pairs of tab key and item count, kept in the order the JSON object gave them;
            /// Desenhar selects the first when no valid tab is chosen.
            /// </summary>
            public List<KeyValuePair<string, int>> Abas = new List<KeyValuePair<string, int>>();
        }

        /// <summary>
        /// One catalog item. Id prefixes the keys of baixados.json, and Data and Atualizado are
        /// compared as plain text in ordinal order.
        /// </summary>
        internal sealed class Item
        {
            /// <summary>
            /// Nome falls back to "Sem nome" and Data to an empty string when missing; Aba, Marca,
            /// Img, Url and Atualizado may stay null.
            /// </summary>
            public string Id, Nome, Categoria, Aba, Marca, Img, ImgHover, Url, Data, Atualizado;
            public bool Gratis;
        }

        /// <summary>
        /// Brand record from the catalog; Icone is taken from the first present of icone, logo or
        /// img.
        /// </summary>
        private sealed class Marca
        {
            public string Chave, Nome, Icone;
        }

        /// <summary>
        /// A missing file or any read or parse error yields an empty dictionary, so a damaged file
        /// behaves like having no records.
        /// </summary>
        private static Dictionary<string, object> LerJson(string arq)
        {
            try { if (File.Exists(arq)) return Json.Ler(File.ReadAllText(arq)); } catch { }
            return new Dictionary<string, object>();
        }
        /// <summary>
        /// Returns the ordinally larger of two stamps, ignoring a null or empty one; text order
        /// means Maior("10", "9") is "9", since '9' sorts after '1'.
        /// </summary>
        private static string Maior(string a, string b)
        {
            if (string.IsNullOrEmpty(a)) return b;
            if (string.IsNullOrEmpty(b)) return a;
            return string.CompareOrdinal(a, b) < 0 ? b : a;
        }
        // Referência do item: o maior carimbo entre os downloads guardados em
        // baixados.json e a linha de base em biblioteca_base.json.
        private static string Referencia(string id, Dictionary<string, object> baixados, Dictionary<string, object> bse)
        {
            // Starts with no reference; stays null when the item has neither a download record
            // with a stamp nor a baseline.
            string r = null;
            // The key test uses id plus "|", so item "12" does not pick up records of item "123".
            foreach (var kv in baixados)
                if (kv.Key.StartsWith(id + "|")) r = Maior(r, Json.Texto(kv.Value, "atualizado"));
            // The baseline takes part in the maximum too, so a dismissed-on-first-sight stamp
            // raises the reference.
            if (bse.TryGetValue(id, out object d) && d != null) r = Maior(r, d.ToString());
            return r;
        }
        // Desatualizado: o item tem carimbo "atualizado" maior que a referência.
        private static bool Desatualizado(Item it, Dictionary<string, object> baixados, Dictionary<string, object> bse)
        {
            // An item without an "atualizado" stamp is never reported as outdated.
            if (string.IsNullOrEmpty(it.Atualizado)) return false;
            string r = Referencia(it.Id, baixados, bse);
            // With no reference at all the item is not outdated; otherwise only a strictly greater
            // stamp counts.
            return r != null && string.CompareOrdinal(it.Atualizado, r) > 0;
        }
        // Conta os itens já baixados que têm versão nova no site e ainda não foram avisados.
        private static void ConferirAtualizados()
        {
            try
            {
                // Without a catalog there is nothing to compare, and the event is not raised.
                if (itens == null) return;
                var baixados = LerBaixados();
                var bse = LerJson(ArqBase);
                var avisados = LerJson(ArqAvisados);
                bool achouNovo = false;
                // Collects the items to report in this pass; it becomes Atualizados at the end.
                var masDispensar = new List<Item>();
                foreach (var it in itens)
                {
                    // Items without a stamp can never be outdated, so they are skipped before any
                    // lookups.
                    if (string.IsNullOrEmpty(it.Atualizado)) continue;
                    // Only items downloaded at least once, in any group or format, are considered.
                    if (!baixados.Keys.Any(k => k.StartsWith(it.Id + "|"))) continue;

                    // First check of a downloaded item: its current stamp becomes the baseline, so
                    // it is not reported now but will be when the site stamp grows.
                    if (Referencia(it.Id, baixados, bse) == null)
                    {
                        // Sem referência ainda: o carimbo atual vira a linha de base.
                        bse[it.Id] = it.Atualizado;
                        achouNovo = true;
                        continue;
                    }
                    // Skips items whose stamp is not above the reference from downloads and
                    // baseline.
                    if (!Desatualizado(it, baixados, bse)) continue;
                    // Skips items already dismissed at this stamp or a later one, so a dismissal
                    // lasts until the site publishes a newer stamp.
                    if (avisados.TryGetValue(it.Id, out object av) && av != null
                        && string.CompareOrdinal(av.ToString(), it.Atualizado) >= 0) continue;
                    // Reaching here means downloaded, newer on the site and not yet dismissed.
                    masDispensar.Add(it);
                }
                // The baseline file is written only when a new baseline was added in this pass.
                if (achouNovo) { try { File.WriteAllText(ArqBase, Json.Escrever(bse)); } catch { } }
                // Replaces the list as a whole, so an item that was updated and re-downloaded
                // drops out.
                Atualizados = masDispensar;
                if (masDispensar.Count > 0) Log.Info("biblioteca: " + masDispensar.Count + " arquivo(s) atualizado(s) no site");
                // The delegate is copied first so the null test and the call see the same
                // subscribers; it is raised on every successful pass, including an empty result.
                var ev = NovidadesMudou;
                if (ev != null) Ui.NaTela("biblioteca: novidades", ev);
            }
            catch (Exception e) { Log.Erro("biblioteca: conferir atualizados", e); }
        }
        /// <summary>
        /// Marks every currently reported item as seen at its current stamp, which
        /// ConferirAtualizados then skips until the stamp grows again.
        /// </summary>
        internal static void DispensarAtualizados()
        {
            var avisados = LerJson(ArqAvisados);
            foreach (var it in Atualizados) avisados[it.Id] = it.Atualizado;
            // A failed write is ignored; the list is still emptied in memory.
            try { File.WriteAllText(ArqAvisados, Json.Escrever(avisados)); } catch { }
            Atualizados = new List<Item>();
            var ev = NovidadesMudou;
            if (ev != null) Ui.Seguro("biblioteca: novidades", ev);
        }

        /// <summary>
        /// Icon name (column 2 of the Botoes row) for a category key, with the same fallback as
        /// Botao.
        /// </summary>
        internal static string QuadroDe(string categoria) => Botao(categoria)[2];
        /// <summary>
        /// Display label (column 1) for a category key; an unknown key returns itself.
        /// </summary>
        internal static string NomeCategoria(string categoria) => Botao(categoria)[1];
        /// <summary>
        /// Holds the timer once started; non-null means IniciarRelogio has already run
        /// successfully.
        /// </summary>
        private static object relogio;
        // Confere o site de novo a cada 3 horas enquanto houver sessão.
        private static void IniciarRelogio()
        {
            // Only one timer per run, however many times the catalog loads.
            if (relogio != null) return;
            try
            {
                // A DispatcherTimer ticks on the dispatcher of the thread that created it; this is
                // called from the UI callback in CarregarAsync.
                var t = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromHours(3) };
                t.Tick += async (o, e) =>
                {
                    // Skips the tick while there is no saved session; PreCarregar reuses a fetch
                    // already running.
                    try { if (ContaFerramenta.Wix.TemSessaoSalva) await PreCarregar(); }
                    catch (Exception ex) { Log.Erro("biblioteca: conferência periódica", ex); }
                };
                // Stored only after Start succeeds, so a failure lets a later load try again.
                t.Start(); relogio = t;
            }
            catch (Exception e) { Log.Erro("biblioteca: relógio", e); }
        }

        // Limpa o que ficou do outro dono da conta: os itens são por login e a
        // lista em disco também guardava o catálogo.
        public static void Esquecer()
        {
            // Clearing the lists makes the next draw show the loading placeholder until a fetch
            // for the new account arrives.
            cats = null;
            itens = null;
            // MinValue makes the next AoAbrir treat the data as stale.
            lidoEm = DateTime.MinValue;
            // Group lists and their errors belong to the old account, so they go too.
            lock (arquivos) { arquivos.Clear(); erroArquivos.Clear(); }
            // Only the catalog cache file is deleted; download records, baselines and dismissals
            // stay on disk.
            try { if (File.Exists(ArqCache)) File.Delete(ArqCache); } catch { }
        }

        // Busca a lista no site e pinta.
        private async void Atualizar(bool doSite)
        {
            // Called with false when the data is fresh enough; then nothing is fetched or redrawn
            // here.
            if (!doSite) return;
            try
            {
                Painel.Status("Atualizando sua biblioteca...", Estilos.Laranja);
                // Shares a fetch already in flight, so several tabs opening together make one
                // request.
                await PreCarregar();
                var cat = cats.FirstOrDefault(x => x.Chave == chave);
                // Uses the site's total when the category is listed, otherwise counts the loaded
                // items, e.g. a Cat with Total 7 reports "7 itens" even if fewer items came.
                int n = cat != null ? cat.Total : itens.Count(i => i.Categoria == chave);
                Painel.Status(n + (n == 1 ? " item" : " itens") + " em " + Titulo + ".", Estilos.Verde);
            }
            catch (Exception e) { Falha("biblioteca", e); }
            finally { Ui.Seguro("biblioteca", Desenhar); }
        }

        // ----- o site -------------------------------------------------------

        // Se a resposta não é JSON, renova o token e tenta de novo; se ainda assim
        // não vier JSON, pede para entrar de novo na conta.
        private static async Task<Dictionary<string, object>> Chamar(string caminho)
        {
            // Logs the site address only on the first call of the run.
            if (!siteLogado) { siteLogado = true; Log.Info("biblioteca: site " + SiteBiblioteca); }
            // Errors other than a non-JSON reply propagate unchanged to the caller.
            try { return await Pedir(caminho); }
            catch (ErroHttp e) when (e.NaoJson)
            {
                // A non-JSON reply gets exactly one token renewal and one repeat.
                Log.Info("resposta sem JSON: renovando o token e tentando de novo");
                RenovarToken();
                try { return await Pedir(caminho); }
                catch (ErroHttp e2) when (e2.NaoJson)
                {
                    // Wraps a second non-JSON reply in an error whose Mensagem asks the user to
                    // sign in again, and Falha shows that text.
                    throw new ErroHttp(e2.Status, "sem-biblioteca", false)
                    { NaoJson = true, Mensagem = "Não foi possível falar com a Biblioteca. Entre de novo na sua conta." };
                }
            }
        }
        private static async Task<Dictionary<string, object>> Pedir(string caminho)
        {
            // Um 502 passageiro do site ganha uma segunda tentativa antes de virar erro.
            try { return await ContaFerramenta.Wix.SiteAsync(caminho, CancellationToken.None, SiteBiblioteca); }
            catch (ErroHttp e) when (e.Status == 502 && !e.NaoJson)
            {
                // Waits 1.5 s and tries once more; a second 502 propagates, as do non-502 errors
                // and non-JSON replies.
                await Task.Delay(1500);
                return await ContaFerramenta.Wix.SiteAsync(caminho, CancellationToken.None, SiteBiblioteca);
            }
        }

        /// <summary>
        /// Turns an exception into one status line and returns it, so BuscarArquivos can keep it
        /// per item. The checks run in order and the first match wins.
        /// </summary>
        private string Falha(string onde, Exception e)
        {
            Log.Erro(onde, e);
            var h = e as ErroHttp;
            string msg;
            // A 401 signs out and clears the profile picture before choosing the text, preferring
            // the server's own message.
            if (h != null && (h.Status == 401)) { ContaFerramenta.Wix.Sair(); FotoPerfil.Limpar(); msg = !string.IsNullOrEmpty(h.Mensagem) ? h.Mensagem : "Sua sessão expirou. Entre de novo."; }
            else if (h != null && !string.IsNullOrEmpty(h.Mensagem)) msg = h.Mensagem; // o servidor já escreveu a frase certa
            else if (h != null && h.MensagemDoServidor) msg = h.Message;
            else if (h != null && h.Status == 403) msg = "Este produto não está na sua conta.";
            else if (h != null && h.Status == 404) msg = "Arquivo indisponível no momento (404).";
            else if (h != null && h.Status == 502) msg = "O site não respondeu. Tente de novo.";
            else if (e.Message.Contains("Entre com sua conta")) msg = e.Message;
            else if (onde == "baixar") msg = "Não consegui abrir: " + e.Message;
            else if (e is System.Net.WebException) msg = "Sem conexão com o site." + (itens != null ? " Mostrando a última lista." : "");
            else msg = e.Message;
            // The message is shown in red on the panel status, which AbrirJanela mirrors into the
            // window.
            Painel.Status(msg, Estilos.Vermelho);
            // Callers that only need the status can ignore the returned text.
            return msg;
        }

        /// <summary>
        /// A read or parse failure is silently ignored, leaving the lists as they were, which may
        /// still be null.
        /// </summary>
        private static void LerCacheDisco()
        {
            // Reuses Converter, so the disk copy replaces all the lists just as a fresh catalog
            // does.
            try { if (File.Exists(ArqCache)) Converter(Json.Ler(File.ReadAllText(ArqCache))); }
            catch { }
        }

        /// <summary>
        /// Builds the new category, item and brand collections in locals and assigns them at the
        /// end, so readers see either the old lists or the complete new ones.
        /// </summary>
        private static void Converter(Dictionary<string, object> r)
        {
            var cs = new List<Cat>();
            foreach (var c in Json.Lista(r, "categorias"))
            {
                // Total goes through Int, so "12" and "12.0" both give 12, and a missing value
                // gives 0.
                var cat = new Cat { Chave = Json.Texto(c, "chave") ?? "", Nome = Json.Texto(c, "nome") ?? "", Total = Int(Json.Texto(c, "total")) };
                // Tab counts arrive as a JSON object of key to count; anything else leaves the
                // category without tabs.
                if (Json.Pegar(c, "abas") is Dictionary<string, object> ab)
                    foreach (var kv in ab) cat.Abas.Add(new KeyValuePair<string, int>(kv.Key, Int(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
                cs.Add(cat);
            }
            var its = new List<Item>();
            foreach (var o in Json.Lista(r, "itens"))
            {
                var it = new Item
                {
                    Id = Json.Texto(o, "id") ?? "",
                    Nome = Json.Texto(o, "nome") ?? "Sem nome",
                    Categoria = Json.Texto(o, "categoria") ?? "",
                    Aba = Json.Texto(o, "aba"),
                    Marca = Json.Texto(o, "marca"),
                    Img = Json.Texto(o, "img"),
                    ImgHover = SegundaImagem(o),
                    Url = Json.Texto(o, "url"),
                    Data = Json.Texto(o, "data") ?? "",
                    Atualizado = Json.Texto(o, "atualizado"),
                    Gratis = string.Equals(Json.Texto(o, "gratis"), "true", StringComparison.OrdinalIgnoreCase)
                };
                // Items without an id are dropped, since the id keys every download record and
                // group fetch.
                if (it.Id.Length > 0) its.Add(it);
            }
            // Ícone da marca: o catálogo manda pronto (campo 'icone', 'logo' ou 'img').
            // Nome e chave viram chaves, sem acento e em minúsculo.
            var mk = new Dictionary<string, Marca>(StringComparer.OrdinalIgnoreCase);
            foreach (var o in Json.Lista(r, "marcas"))
            {
                var m = new Marca
                {
                    Chave = Json.Texto(o, "chave") ?? "",
                    Nome = Json.Texto(o, "nome") ?? Json.Texto(o, "chave") ?? "",
                    Icone = Json.Texto(o, "icone") ?? Json.Texto(o, "logo") ?? Json.Texto(o, "img")
                };
                // A brand without name or key cannot be looked up and is skipped.
                if (m.Nome.Length == 0) continue;
                // Both entries use Sem, so "Honda" and "honda" or an accented spelling reach the
                // same Marca; a later brand with the same name replaces an earlier one.
                mk[Sem(m.Nome)] = m;
                if (m.Chave.Length > 0) mk[Sem(m.Chave)] = m;
            }
            // Brands are swapped before the lists so a draw triggered by the new lists finds the
            // matching icons.
            marcasSite = mk;

            cats = cs; itens = its;
            // A new catalog may change file groups, so every cached group list is dropped and
            // fetched again on demand.
            lock (arquivos) arquivos.Clear(); // biblioteca nova: cobertura velha sai
        }

        /// <summary>
        /// A failed parse leaves 0; the cast truncates, so "3.9" gives 3.
        /// </summary>
        private static int Int(string s) { double v; double.TryParse(s ?? "", NumberStyles.Any, CultureInfo.InvariantCulture, out v); return (int)v; }
        /// <summary>
        /// Lowercases, decomposes accented letters and drops the combining marks, e.g. "São"
        /// becomes "sao"; spaces are kept, unlike Normalizar.
        /// </summary>
        private static string Sem(string s)
        {
            string f = (s ?? "").ToLowerInvariant().Normalize(NormalizationForm.FormD);
            var b = new StringBuilder();
            foreach (char ch in f) if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) b.Append(ch);
            return b.ToString();
        }

        // ----- montagem da UI -----------------------------------------------

        // Janela inteira: status embaixo, painéis de login, vazio e lista, e a
        // coluna do item escolhido à direita.
        private string JanelaXaml()
        {
            // Row of Botoes for this tab: column 1 is the title, column 4 the store button text.
            string[] bt = Botao(chave);
            // Root of the whole window. Every named element below is looked up later by El, so the
            // names must stay in step with the code that uses them.
            var s = new StringBuilder("<DockPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Tag='BriveVo' Background='{DynamicResource CorFundo}'>");
            // Status bar docked at the bottom; the mirror set in AbrirJanela writes into txStatus
            // and ptStatus.
            s.Append("<Border DockPanel.Dock='Bottom' Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='0,1,0,0' Padding='18,9'>"
                + "<StackPanel Orientation='Horizontal'>"
                + "<Ellipse Name='ptStatus' Width='7' Height='7' Fill='" + Estilos.Apagado + "' VerticalAlignment='Center'/>"
                + "<TextBlock Name='txStatus' Margin='9,0,0,0' FontSize='12.5' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center' TextTrimming='CharacterEllipsis'/>"
                + "</StackPanel></Border>");
            // The login, empty and list panels share this grid cell, and Mostrar keeps exactly one
            // of them visible.
            s.Append("<Grid Margin='22,18,22,16'>");

            // Sem sessão: pede login
            s.Append("<StackPanel Name='pnLogin' VerticalAlignment='Center' HorizontalAlignment='Center' Width='340'>"
                + Xb.Cartao("<StackPanel HorizontalAlignment='Center' Margin='0,8,0,4'>"
                    + "<Border Width='52' Height='52' CornerRadius='14' Background='{DynamicResource CorLaranjaFundo}' HorizontalAlignment='Center'>"
                    + "<Border HorizontalAlignment='Center' VerticalAlignment='Center'>" + Icones.Xaml("cadeado", 28, Estilos.Laranja, Estilos.LaranjaFundo) + "</Border></Border>"
                    + "<TextBlock Text='Entre com sua conta Padrão Off Road' FontSize='13' FontWeight='SemiBold' HorizontalAlignment='Center' Margin='0,16,0,0'/>"
                    + "<TextBlock Text='Seus arquivos comprados e os grátis aparecem aqui.' FontSize='11' Foreground='{DynamicResource CorSuave}' HorizontalAlignment='Center' TextWrapping='Wrap' TextAlignment='Center' Margin='0,4,0,16'/>"
                    + "<Grid Width='240'>" + Xb.Bt("btEntrar", "Entrar", "pri", "capacete", null, true) + "</Grid>"
                    + "</StackPanel>", null, "16", "0")
                + "</StackPanel>");

            // Categoria sem nenhum item na conta
            s.Append("<StackPanel Name='pnVazio' Visibility='Collapsed' VerticalAlignment='Center' HorizontalAlignment='Center' Width='340'>"
                + Xb.Cartao("<StackPanel HorizontalAlignment='Center' Margin='0,8,0,4'>"
                    + "<Border Width='52' Height='52' CornerRadius='14' Background='{DynamicResource CorCartao}' HorizontalAlignment='Center'>"
                    + "<ContentControl Name='icVazio' Focusable='False' HorizontalAlignment='Center' VerticalAlignment='Center'/></Border>"
                    + "<TextBlock Text='Você ainda não tem itens aqui' FontSize='13' FontWeight='SemiBold' HorizontalAlignment='Center' Margin='0,16,0,16'/>"
                    + "<Grid Width='240'>" + Xb.Bt("btLoja", "Ver na loja", "pri", "buscar", null, true) + "</Grid>"
                    + "</StackPanel>", null, "16", "0")
                + "</StackPanel>");

            // Lista: grade à esquerda, item escolhido à direita
            s.Append("<Grid Name='pnLista' Visibility='Collapsed'><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='18'/><ColumnDefinition Width='290'/></Grid.ColumnDefinitions>");
            // Left column: header, brand chips, tab, search and view controls, then the scrollable
            // grid.
            s.Append("<DockPanel>");
            // Header with the uppercase category title, the summary line set by Desenhar and the
            // store button.
            s.Append("<Grid DockPanel.Dock='Top'><Grid.ColumnDefinitions><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>"
                + "<StackPanel><TextBlock Text='" + Ui.Esc(bt[1].ToUpperInvariant()) + "' FontFamily='{DynamicResource Titulo}' FontSize='30' FontWeight='SemiBold'/>"
                + "<TextBlock Name='txResumo' FontSize='13' Foreground='{DynamicResource CorSuave}' Margin='0,2,0,0'/></StackPanel>"
                + "<Button Name='btMais' Grid.Column='1' Style='{DynamicResource Bt}' Height='34' Padding='8,0' VerticalAlignment='Center' ToolTip='Comprar na loja Padrão Off Road'>"
                + Xb.Rotulo(bt[4], "cestinha") + "</Button></Grid>");
            // Brand chips scroll sideways only, so many brands never push the grid down.
            s.Append("<ScrollViewer DockPanel.Dock='Top' Margin='0,14,0,0' HorizontalScrollBarVisibility='Auto' VerticalScrollBarVisibility='Disabled' Padding='0,0,0,6'>"
                + "<ContentControl Name='marcas' Focusable='False'/></ScrollViewer>");
            // Tab chips, search box and grid/list switch on one row; Desenhar fills the abas and
            // vista slots.
            s.Append("<Grid DockPanel.Dock='Top' Margin='0,10,0,12'><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/><ColumnDefinition Width='Auto'/></Grid.ColumnDefinitions>"
                + "<ContentControl Name='abas' Focusable='False' VerticalAlignment='Center' Margin='0,0,10,0'/>"
                + "<Grid Grid.Column='1' VerticalAlignment='Center' Margin='0,8,10,-8'>" + Xb.Busca("tbBusca", "Buscar moto, modelo ou ano…") + "</Grid>"
                + "<ContentControl Name='vista' Grid.Column='2' Focusable='False' VerticalAlignment='Center'/></Grid>");
            // Desenhar replaces the content of "grade" with the built cards or rows.
            s.Append("<ScrollViewer VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled'><ContentControl Name='grade' Focusable='False' Margin='0,0,6,0'/></ScrollViewer>");
            s.Append("</DockPanel>");

            // Right column: details of the selected item, with folder and refresh buttons docked
            // below, shown only with the list.
            s.Append("<DockPanel Grid.Column='2'>"
                + "<StackPanel Name='pnRodape' DockPanel.Dock='Bottom' Visibility='Collapsed'>"
                + Xb.Linha(10, new[] { Xb.Bt("btPasta", "Pasta", "sec", "pasta_nova", null, true), Xb.Bt("btAtualizar", "Atualizar", "sec", "atualizar", null, true) })
                + "</StackPanel>"
                + "<Border Background='{DynamicResource CorCartao}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='12' Padding='14'><StackPanel>"
                + "<TextBlock Text='ITEM ESCOLHIDO' Style='{DynamicResource Rotulo}' Margin='0,0,0,10'/>"
                + "<TextBlock Name='txNada' Text='Clique num item para ver os detalhes. Clique duplo abre no CorelDRAW.' FontSize='12' Foreground='{DynamicResource CorSuave}' TextWrapping='Wrap'/>"
                + "<StackPanel Name='pnSel' Visibility='Collapsed'>"
                + "<Border CornerRadius='9' Background='{DynamicResource CorPrevia}' Height='230' ClipToBounds='True'><ContentControl Name='imgSel' Focusable='False'/></Border>"
                + "<TextBlock Name='txSel' FontSize='14' FontWeight='SemiBold' TextWrapping='Wrap' Margin='0,12,0,0'/>"
                + "<TextBlock Name='txMarcaSel' FontSize='11.5' Foreground='{DynamicResource CorSuave}' Margin='0,2,0,0'/>"
                + "<TextBlock Name='txSelSub' FontSize='11.5' Foreground='{DynamicResource CorSuave}' Margin='0,8,0,0' TextWrapping='Wrap'/>"
                + Xb.Linha(14, new[] { Xb.Bt("btAbrir", "Abrir no CorelDRAW", "pri", "importar", null, true) })
                + "</StackPanel></StackPanel></Border></DockPanel>");
            // Closes the list grid, the outer grid and the DockPanel opened at the start.
            s.Append("</Grid></Grid></DockPanel>");
            // Ligar parses this text once and keeps the result in conteudo.
            return s.ToString();
        }

        // Cria a janela na primeira vez (recursos, ícone, dono = janela do CorelDRAW);
        // fechar só esconde. Depois põe o conteúdo nela e a traz para a frente.
        private void AbrirJanela()
        {
            // Window setup runs only once per tab instance.
            if (janela == null)
            {
                // The title carries the tab label; the window stays off the taskbar.
                janela = Ui.Parse("<Window xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Title='BriveVo · " + Ui.Esc(Botao(chave)[1]) + "' Width='1180' Height='780' MinWidth='820' MinHeight='540' Background='{DynamicResource CorFundo}' WindowStartupLocation='CenterScreen' ShowInTaskbar='False'/>");
                // Without the shared resources the DynamicResource colors and styles would not
                // resolve; a failure is only logged.
                try { janela.Resources.MergedDictionaries.Add(Ui.Parse(Ui.Recursos)); }
                catch (Exception e) { Log.Erro("biblioteca janela recursos", e); }
                try { janela.Icon = Ui.Parse("<BitmapImage xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' UriSource='" + Path.Combine(Ui.PastaAddon, "rastro.ico") + "'/>"); }
                catch { }
                // Closing is cancelled and turned into Hide, so running downloads, the search text
                // and the selection survive a close.
                janela.Closing += new System.ComponentModel.CancelEventHandler((o, e) =>
                {
                    e.Cancel = true;
                    try { janela.Hide(); } catch { }
                    // Stops mirroring status text into the hidden window.
                    Painel.Espelho = null;
                });
                try
                {
                    // Sets the owner through WindowInteropHelper loaded by reflection, giving the
                    // host main window as owner so the library stays above it and follows its
                    // minimizing.
                    Type ajudante = Type.GetType("System.Windows.Interop.WindowInteropHelper, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                    object ajuda = Activator.CreateInstance(ajudante, new object[] { janela });
                    ajudante.GetProperty("Owner").SetValue(ajuda, (object)new IntPtr(Convert.ToInt64(BriveVo.Cdr.App.AppWindow.Handle)), null);
                }
                catch (Exception e) { Log.Erro("biblioteca janela dono", e); }
            }
            // Moves the shared content into the window only when it is not already there.
            if (conteudo != null && janela.Content != conteudo)
            {
                try
                {
                    // A WPF element can be the content of only one parent at a time, so the panel
                    // that held it lets go first.
                    var pai = conteudo.Parent;
                    if (pai != null && pai != janela) pai.Content = null;
                }
                catch { }
                janela.Content = conteudo;
            }
            // Set on every open so status messages appear in the window's own bar; errors are
            // swallowed because the elements may not be reachable.
            Painel.Espelho = (t, c) =>
            {
                try
                {
                    El("txStatus").Text = t;
                    El("ptStatus").Fill = Ui.Pincel(c);
                }
                catch { }
            };
            // Show, restore from minimized, then Activate, so reopening a minimized window brings
            // it forward.
            janela.Show();
            try
            {
                object estado = janela.WindowState;
                // WindowState is read through a dynamic object, hence the integer comparison
                // against Minimized.
                if (Convert.ToInt32(estado) == (int)WindowState.Minimized) janela.WindowState = WindowState.Normal;
            }
            catch { }
            janela.Activate();
        }

        /// <summary>
        /// Shows the named panel and collapses the other two; the folder/refresh footer appears
        /// only with the list.
        /// </summary>
        private void Mostrar(string painel)
        {
            foreach (var n in new[] { "pnLogin", "pnVazio", "pnLista" })
            {
                El(n).Visibility = n == painel ? Visibility.Visible : Visibility.Collapsed;
            }
            El("pnRodape").Visibility = painel == "pnLista" ? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// Rebuilds the visible state from the shared lists and this tab's tab, brand, search and
        /// selection; every UI change ends up calling it again.
        /// </summary>
        private void Desenhar()
        {
            // Without a saved session only the login panel is shown.
            if (!ContaFerramenta.Wix.TemSessaoSalva)
            {
                Mostrar("pnLogin");
                return;
            }
            // Catalog not read yet: shows the list panel with a loading message and no tabs or
            // selection.
            if (itens == null)
            {
                Mostrar("pnLista");
                El("abas").Content = null;
                El("pnSel").Visibility = Visibility.Collapsed;
                El("grade").Content = Ui.Parse(Vazio("Carregando sua biblioteca..."));
                return;
            }
            // Items of this category, before tab, brand and search filters.
            var doTipo = itens.Where(i => i.Categoria == chave).ToList();
            var cat = cats != null ? cats.FirstOrDefault(c => c.Chave == chave) : null;
            // The empty panel appears only when there are no items and the site reports no total;
            // a category with a positive total but no items still gets the list.
            if (doTipo.Count == 0 && (cat == null || cat.Total == 0))
            {
                // Adds the XAML namespaces to the Viewbox so the icon fragment parses on its own.
                El("icVazio").Content = Ui.Parse(Icones.Xaml(Botao(chave)[2], 28, "#a39f9a", "#2d2b28").Replace("<Viewbox ", "<Viewbox xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' "));
                Mostrar("pnVazio");
                return;
            }
            Mostrar("pnLista");

            // Abinhas de tipo que o site manda na categoria (com a contagem de cada uma)
            var abas = cat != null ? cat.Abas : new List<KeyValuePair<string, int>>();
            // Tabs come only from the site's per-category counts.
            if (abas.Count > 0)
            {
                // Keeps the chosen tab while it still exists, otherwise falls back to the first
                // one.
                if (aba == null || !abas.Any(a => a.Key == aba)) aba = abas[0].Key;
                var chaves = abas.Select(a => a.Key).ToList();
                // Chip text is the capitalized key plus its count, e.g. key "adesivo" with 5 gives
                // "Adesivo 5".
                var rotulos = abas.Select(a => Rotulo(a.Key) + " " + a.Value).ToArray();
                dynamic faixa = Ui.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>"
                    + Xb.Chips("abasBib", "c", rotulos, chaves.IndexOf(aba)) + "</ContentControl>");
                // Chips are named c0, c1, … in the same order as chaves, so index t maps back to
                // its key.
                for (int t = 0; t < chaves.Count; t++)
                {
                    // Copied per pass so each handler keeps its own tab key.
                    string k = chaves[t];
                    dynamic chip = Ui.Achar(faixa, "c" + t);
                    chip.Checked += new RoutedEventHandler((o, e) => Ui.Seguro("aba", () =>
                    {
                        // Only an actual change clears the selection and redraws; re-checking the
                        // current chip does nothing.
                        if (aba != k) { aba = k; sel = null; Desenhar(); }
                    }));
                }
                El("abas").Content = faixa;
            }
            else
            {
                // No tabs: the tab filter is off, so every item of the category passes.
                aba = null;
                El("abas").Content = null;
            }

            // The summary counts the whole category, not only the current tab, brand or search.
            try { El("txResumo").Text = "Você possui " + doTipo.Count + (doTipo.Count == 1 ? " arquivo" : " arquivos") + " em " + Botao(chave)[1] + "."; } catch { }

            // Tab match ignores case; a null tab passes every item.
            var daAba = doTipo.Where(i => aba == null || string.Equals(i.Aba, aba, StringComparison.OrdinalIgnoreCase)).ToList();

            // Lateral com os chips das marcas que têm produto nesta aba
            DesenharMarcas(daAba);

            // Grade ou lista: o jeito escolhido fica salvo.
            DesenharVista();

            // Busca instantânea ao digitar; acha nome e marca.
            string busca = Sem(((string)El("tbBusca").Text ?? "").Trim());

            // Filters by brand and by search over name plus brand, then sorts newest first by
            // comparing Data as text.
            var daLista = daAba.Where(i => marca == null || Sem(i.Marca) == marca)
                .Where(i => busca.Length == 0 || Sem(i.Nome + " " + i.Marca).Contains(busca))
                .OrderByDescending(i => i.Data, StringComparer.Ordinal).ToList();

            // Read once per draw and reused for every card's badge.
            var bases = LerBaixados();
            var dados = LerJson(ArqBase);

            object miolo;
            // An empty result says whether the search or the tab itself has no items.
            if (daLista.Count == 0)
            {
                miolo = Ui.Parse(Vazio(busca.Length > 0 ? "Nada com esse nome." : "Você ainda não tem itens aqui."));
            }
            else
            {
                // Rows go in a vertical StackPanel, cards in a WrapPanel whose negative margin
                // offsets the cards' own margins.
                bool emLista = vista == "lista";
                var s = new StringBuilder(emLista ? "<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" : "<WrapPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Margin='-5,0,-5,0'>");

                for (int i = 0; i < daLista.Count; i++)
                {
                    var it = daLista[i];
                    // Highlight follows the selected item's id, so it survives the list being
                    // rebuilt.
                    bool marcado = sel != null && sel.Id == it.Id;
                    // Every download record of this item, across groups and formats.
                    var meus = bases.Where(kv => kv.Key.StartsWith(it.Id + "|")).Select(kv => kv.Value).ToList();
                    string selo = null, cor = null, fundo = null;
                    // Badge priority: "atualizado" when a record's date is older than the item's
                    // or its stamp is newer, else "baixado", else "grátis" for free items, else
                    // none.
                    if (meus.Count > 0 && (meus.Any(d => string.CompareOrdinal(Json.Texto(d, "data") ?? "", it.Data) < 0) || Desatualizado(it, bases, dados)))
                    { selo = "atualizado"; cor = "#ff9933"; fundo = "#3a2d1f"; }
                    else if (meus.Count > 0) { selo = "baixado"; cor = "#4cc38a"; fundo = "#1d3328"; }
                    else if (it.Gratis) { selo = "grátis"; cor = "#d8d2c8"; fundo = "#3b3835"; }

                    // Covers are drawn only for absolute URLs; otherwise the category icon
                    // remains.
                    bool temImg = Uri.IsWellFormedUriString(it.Img ?? "", UriKind.Absolute);
                    if (emLista)
                    {
                        // Row layout uses the same m{i}/a{i} names, so the handler wiring below
                        // serves both views.
                        s.Append(Linha(it, i, marcado, temImg, selo, cor, fundo, meus.Count > 0));
                        continue;
                    }
                    // Cartão de 184 com capa quadrada e o selo por cima.
                    s.Append("<Grid Margin='5' Width='184'>"
                        + "<Button Name='m" + i + "' Style='{DynamicResource CartaoBt}' Padding='0'"
                        + (marcado ? " BorderBrush='{DynamicResource CorLaranja}'" : "")
                        + ">"
                        + "<Button.ToolTip><ToolTip MaxWidth='230' Background='#f2f0ec' Foreground='{DynamicResource CorEscuro}' BorderThickness='0' Padding='8,5'>"
                        + "<StackPanel><TextBlock Text='" + Ui.Esc(it.Nome) + "' TextWrapping='Wrap' FontSize='12' FontWeight='SemiBold' Foreground='{DynamicResource CorEscuro}'/>"
                        + (string.IsNullOrEmpty(it.Marca) ? "" : "<TextBlock Text='" + Ui.Esc(it.Marca) + "' TextWrapping='Wrap' FontSize='11' Foreground='#5b5751' Margin='0,1,0,0'/>")
                        + "<TextBlock Text='Clique duplo abre no CorelDRAW' TextWrapping='Wrap' FontSize='11' Foreground='#5b5751' Margin='0,3,0,0'/></StackPanel></ToolTip></Button.ToolTip>"
                        + "<StackPanel><Grid Height='{Binding ActualWidth, RelativeSource={RelativeSource Self}}'>"
                        + "<Border CornerRadius='7' Background='{DynamicResource CorPrevia}'/>"
                        + "<Border HorizontalAlignment='Center' VerticalAlignment='Center'>" + Icones.Xaml(Botao(chave)[2], 40, "#4a4743", "#1f1e1c") + "</Border>"
                        + (temImg ? "<Image Stretch='UniformToFill' Margin='1'><Image.Source><BitmapImage UriSource='" + Ui.Esc(it.Img) + "' DecodePixelWidth='240'/></Image.Source></Image>" + Hover(it, 240) : "")
                        + (selo != null ? "<Border Background='" + fundo + "' CornerRadius='9' Padding='7,1' HorizontalAlignment='Right' VerticalAlignment='Top' Margin='0,6,6,0'><TextBlock Text='" + selo + "' FontSize='10' FontWeight='SemiBold' Foreground='" + cor + "'/></Border>" : "")
                        + "</Grid>"
                        + "<TextBlock Text='" + Ui.Esc(it.Nome) + "' FontSize='12.5' FontWeight='SemiBold' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap' Margin='0,8,0,0'/>"
                        + (string.IsNullOrEmpty(it.Marca) ? "" : "<TextBlock Text='" + Ui.Esc(it.Marca) + "' FontSize='10' Foreground='" + Estilos.Apagado + "' TextTrimming='CharacterEllipsis'/>")
                        + "</StackPanel></Button>"
                        // Abrir fora do Button do cartão para o clique não virar duplo-clique.
                        + "<Grid Margin='13.5' VerticalAlignment='Top' Height='{Binding ActualWidth, RelativeSource={RelativeSource Self}}'>"
                        + "<Button Name='a" + i + "' Style='{DynamicResource BtPri}' Height='26' Padding='2,0' HorizontalAlignment='Right' VerticalAlignment='Bottom' Margin='0,0,6,6' ToolTip='" + (meus.Count > 0 ? "Abrir no CorelDRAW" : "Baixar e abrir no CorelDRAW") + "'>"
                        + Xb.Rotulo("Abrir", "importar").Replace("FontSize='13'", "FontSize='11'")
                        + "</Button></Grid></Grid>");
                }
                // The closing tag matches the opening panel chosen above.
                miolo = Ui.Parse(s.Append(emLista ? "</StackPanel>" : "</WrapPanel>").ToString());
                // Handlers are attached after parsing, by the names m{i} and a{i}, to the item at
                // the same index.
                for (int i = 0; i < daLista.Count; i++)
                {
                    var it = daLista[i];
                    Ui.Clique(miolo, "m" + i, () =>
                    {
                        // Double click detection: a second click on the same item within 500 ms,
                        // e.g. two clicks 300 ms apart on one card, opens it.
                        var agora = DateTime.Now;
                        bool duplo = ultimoClique == it.Id && (agora - quandoClique).TotalMilliseconds < 500;
                        // After a double click the memory is cleared, so a third quick click
                        // counts as a new single click.
                        ultimoClique = duplo ? null : it.Id;
                        quandoClique = agora;
                        sel = it;
                        if (duplo) { AbrirProduto(it); return; }
                        // A single click redraws to move the highlight, then starts the group
                        // fetch whose end refreshes the detail column.
                        Desenhar(); CarregarArquivos(it);
                    });
                    // The separate open button selects and opens at once, with no double click
                    // needed.
                    Ui.Clique(miolo, "a" + i, () => { sel = it; AbrirProduto(it); });
                }
            }
            // Replaces the grid content as a whole, so old handlers go with the old elements.
            El("grade").Content = miolo;
            // Refreshes the detail column to match the new filter and selection.
            DesenharSelecao();
        }

        // Capa com mouse por cima: a segunda imagem vem com nomes variados,
        // então olha os nomes conhecidos e, sem nenhum, pega a segunda da lista de imagens.
        private static string SegundaImagem(object o)
        {
            // The first non-empty field among these names wins.
            foreach (string n in new[] { "imgHover", "img_hover", "imgHover2", "img2", "hover", "imagemHover", "imgSecundaria" })
            {
                string v = Json.Texto(o, n);
                if (!string.IsNullOrEmpty(v)) return v;
            }
            try
            {
                // Entries of "imagens" may be plain strings or objects with a url; empty ones are
                // dropped.
                var lista = Json.Lista(o, "imagens").Cast<object>()
                    .Select(x => (x as string) ?? Json.Texto(x, "url")).Where(x => !string.IsNullOrEmpty(x)).ToList();
                // The second image is used, since the first is taken as the main cover.
                if (lista.Count > 1) return lista[1];
            }
            catch { }
            return null;
        }

        // Segunda capa por trás, invisível por padrão; aparece quando o ponteiro
        // passa por cima de qualquer parte do cartão (Trigger no Button ancestral).
        // IsHitTestVisible=False garante que o clique continua sendo do Button.
        private static string Hover(Item it, int px)
        {
            // No hover layer when the second image is missing, not an absolute URL or the same as
            // the cover.
            if (!Uri.IsWellFormedUriString(it.ImgHover ?? "", UriKind.Absolute) || it.ImgHover == it.Img) return "";
            return "<Image Stretch='UniformToFill' Margin='1' IsHitTestVisible='False'><Image.Source><BitmapImage UriSource='" + Ui.Esc(it.ImgHover) + "' DecodePixelWidth='" + px + "'/></Image.Source>"
                + "<Image.Style><Style TargetType='Image'><Setter Property='Opacity' Value='0'/>"
                + "<Style.Triggers><DataTrigger Binding='{Binding IsMouseOver, RelativeSource={RelativeSource AncestorType=Button}}' Value='True'><Setter Property='Opacity' Value='1'/></DataTrigger></Style.Triggers></Style></Image.Style></Image>";
        }
        /// <summary>
        /// One row of the list view: 64-pixel thumbnail, name and brand, badge, and an open button
        /// outside the card button.
        /// </summary>
        private string Linha(Item it, int i, bool marcado, bool temImg, string selo, string cor, string fundo, bool baixado)
        {
            return "<Grid Margin='0,0,0,6'>"
                + "<Button Name='m" + i + "' Style='{DynamicResource CartaoBt}' Padding='8'"
                + (marcado ? " BorderBrush='{DynamicResource CorLaranja}'" : "")
                + " HorizontalContentAlignment='Stretch' ToolTip='Clique duplo abre no CorelDRAW'>"
                + "<Grid>"
                + "<Grid.ColumnDefinitions><ColumnDefinition Width='64'/><ColumnDefinition/><ColumnDefinition Width='Auto'/><ColumnDefinition Width='96'/></Grid.ColumnDefinitions>"
                + "<Grid Width='64' Height='64'>"
                + "<Border CornerRadius='7' Background='{DynamicResource CorPrevia}'/>"
                + "<Border HorizontalAlignment='Center' VerticalAlignment='Center'>" + Icones.Xaml(Botao(chave)[2], 26, "#4a4743", "#1f1e1c") + "</Border>"

                + (temImg ? "<Image Stretch='UniformToFill' Margin='1'><Image.Source><BitmapImage UriSource='" + Ui.Esc(it.Img) + "' DecodePixelWidth='128'/></Image.Source></Image>" + Hover(it, 128) : "")
                + "</Grid>"
                + "<StackPanel Grid.Column='1' VerticalAlignment='Center' Margin='14,0,10,0'>"
                + "<TextBlock Text='" + Ui.Esc(it.Nome) + "' FontSize='13.5' FontWeight='SemiBold' TextTrimming='CharacterEllipsis'/>"
                + (string.IsNullOrEmpty(it.Marca) ? "" : "<TextBlock Text='" + Ui.Esc(it.Marca) + "' FontSize='11.5' Foreground='" + Estilos.Apagado + "' Margin='0,2,0,0'/>")
                + "</StackPanel>"
                + (selo != null ? "<Border Grid.Column='2' Background='" + fundo + "' CornerRadius='9' Padding='8,2' VerticalAlignment='Center' Margin='0,0,10,0'><TextBlock Text='" + selo + "' FontSize='10.5' FontWeight='SemiBold' Foreground='" + cor + "'/></Border>" : "")
                + "</Grid></Button>"
                // Abrir sempre presente, fora do Button do cartão para o clique não
                // virar duplo-clique.
                + "<Button Name='a" + i + "' Style='{DynamicResource BtPri}' Height='30' Width='88' Padding='2,0' HorizontalAlignment='Right' VerticalAlignment='Center' Margin='0,0,12,0' ToolTip='" + (baixado ? "Abrir no CorelDRAW" : "Baixar e abrir no CorelDRAW") + "'>"
                + Xb.Rotulo("Abrir", "importar").Replace("FontSize='13'", "FontSize='11'")
                + "</Button></Grid>";
        }

        // Faixa de chips de marca: Name="mk_t" para o Todas, Name="mk0..N" para cada marca.
        private void DesenharMarcas(List<Item> daAba)
        {
            // Marcas do tipo em ordem (sem repetir, sem marca vazia)
            var usadas = daAba.Where(i => !string.IsNullOrWhiteSpace(i.Marca))
                              .GroupBy(i => Sem(i.Marca)).Select(g => g.First().Marca.Trim())
                              .OrderBy(n => Sem(n), StringComparer.Ordinal).ToList();

            // A brand chosen on another tab that has no item here is cleared.
            if (marca != null && !usadas.Any(n => Sem(n) == marca)) marca = null; // marca sumiu nesta aba
            // Fewer than two brands makes the filter pointless, so the strip is hidden and the
            // brand choice cleared.
            if (usadas.Count < 2) { El("marcas").Content = null; marca = null; return; }

            var s = new StringBuilder("<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Orientation='Horizontal'>");
            // The "Todas" chip is active whenever no brand is chosen.
            s.Append(ChipMarca("mk_t", "Todas", null, marca == null));
            for (int i = 0; i < usadas.Count; i++)
            {
                // May start an icon download and return null, in which case this draw shows the
                // brand's initial.
                string icone = IconeMarca(usadas[i]);
                s.Append(ChipMarca("mk" + i, usadas[i], icone, marca == Sem(usadas[i])));
            }
            object miolo = Ui.Parse(s.Append("</StackPanel>").ToString());
            // Returns to all brands only when a brand was chosen, clearing the selection.
            Ui.Clique(miolo, "mk_t", () => { if (marca != null) { marca = null; sel = null; Desenhar(); } });
            for (int i = 0; i < usadas.Count; i++)
            {
                // Stored normalized, matching how marca is compared everywhere else.
                string n = Sem(usadas[i]);
                Ui.Clique(miolo, "mk" + i, () => { if (marca != n) { marca = n; sel = null; Desenhar(); } });
            }
            El("marcas").Content = miolo;
        }

        // Chip 86x72: ícone em cima e rótulo embaixo. Ícone: SVG do catálogo,
        // PNG via Image, ou a inicial da marca; "Todas" usa o ícone de camadas.
        private static string ChipMarca(string nome, string texto, string icone, bool ativo)
        {
            // Text and icon are dark on the active orange chip and light on inactive ones.
            string cor = ativo ? "#1b1a18" : "#d8d2c8";
            string cap;
            // No icon: "Todas" uses the layers icon, any other chip the uppercase first letter of
            // its text.
            if (icone == null)
            {
                cap = texto == "Todas"
                    ? Icones.Xaml("camadas", 22, cor, ativo ? "#ff9933" : "#2c2b28")
                    : "<TextBlock Text='" + Ui.Esc(texto.Substring(0, 1).ToUpperInvariant()) + "' FontSize='20' FontWeight='Bold' Foreground='" + cor + "' HorizontalAlignment='Center'/>";
            }
            else if (icone.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // SVG icons are read from the local file IconeMarca saved; an empty or
                    // unreadable file leaves the chip without an icon.
                    var d = Svg.Arquivo(icone);
                    cap = d.Vazio ? "" : d.Xaml(44, 24, cor).Replace("<Viewbox ", "<Viewbox HorizontalAlignment='Center' ");
                }
                catch (Exception e) { Log.Erro("ícone svg " + icone, e); cap = ""; }
            }
            else
            {
                // Other icons load straight from their URL, decoded at double the displayed
                // height.
                cap = "<Image Height='24' MaxWidth='48' Stretch='Uniform' HorizontalAlignment='Center'>"
                    + "<Image.Source><BitmapImage UriSource='" + Ui.Esc(icone) + "' DecodePixelHeight='48'/></Image.Source></Image>";
            }
            // A custom template replaces the button chrome; only inactive chips get the hover
            // border.
            return "<Button Name='" + nome + "' Width='86' Height='72' Margin='0,0,8,0' Cursor='Hand' ToolTip='" + Ui.Esc(texto) + "'>"
                + "<Button.Template><ControlTemplate TargetType='Button'>"
                + "<Border Name='b' CornerRadius='12' Background='" + (ativo ? "#ff9933" : "#2c2b28") + "' BorderBrush='" + (ativo ? "#ff9933" : "#3b3835") + "' BorderThickness='1'>"
                + "<StackPanel VerticalAlignment='Center'>"
                + "<Grid Height='26'>" + cap + "</Grid>"
                + "<TextBlock Text='" + Ui.Esc(texto) + "' FontSize='11.5' FontWeight='SemiBold' Foreground='" + cor + "' HorizontalAlignment='Center' TextTrimming='CharacterEllipsis' Margin='4,6,4,0'/>"
                + "</StackPanel>"
                + "</Border>"
                + (ativo ? "" : "<ControlTemplate.Triggers><Trigger Property='IsMouseOver' Value='True'><Setter TargetName='b' Property='BorderBrush' Value='{DynamicResource CorLaranja}'/></Trigger></ControlTemplate.Triggers>")
                + "</ControlTemplate></Button.Template></Button>";
        }

        // Ícone de marca: do catálogo (icone|logo|img). SVG é baixado uma vez e fica
        // em disco; PNG vai direto pela URL. Devolve o que o ChipMarca entende: .svg
        // local, URL da imagem, ou null = cai na inicial da marca.
        private string IconeMarca(string nomeMarca)
        {
            // Returns null when the brand is unknown or has no icon, so the chip falls back to its
            // initial.
            Marca m;
            if (!marcasSite.TryGetValue(Sem(nomeMarca), out m) || string.IsNullOrEmpty(m.Icone)) return null;
            if (!Uri.IsWellFormedUriString(m.Icone, UriKind.Absolute)) return null;
            // The query string is dropped before the extension test, e.g. "…/logo.svg?v=2" still
            // counts as SVG.
            string caminho = m.Icone.Split('?')[0];
            // Non-SVG icons are returned as the URL for the image element to load.
            if (!caminho.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)) return m.Icone;

            // SVGs are stored under a "marcas" folder in the data folder, named after the cleaned
            // brand key, or its name when the key is empty.
            string arq = Path.Combine(Pastas.Criar(Path.Combine(Pastas.Dados, "marcas")),
                Limpo(m.Chave.Length > 0 ? m.Chave : m.Nome) + ".svg");
            // Once on disk, the file path is returned and no download is made.
            if (File.Exists(arq)) return arq;

            // Um download por ícone: o mesmo arquivo não sai de novo enquanto baixa.
            lock (baixandoIcone) { if (!baixandoIcone.Add(arq)) return null; }
            // Started without waiting; this draw uses the initial, and BaixarIcone redraws when
            // the file has arrived.
            BaixarIcone(m.Icone, arq);
            return null;
        }
        /// <summary>
        /// Async void: failures are only logged, and success triggers a redraw that now finds the
        /// file.
        /// </summary>
        private async void BaixarIcone(string url, string arq)
        {
            try { await WixConta.BaixarAsync(url, arq, CancellationToken.None, SiteBiblioteca); Ui.NaTela("ícone da marca", Desenhar); }
            catch (Exception e) { Log.Erro("ícone da marca " + url, e); }
        }

        // Chips de Grade/Lista; a escolha fica salva na configuração.
        private void DesenharVista()
        {
            // Chip 0 is the grid and chip 1 the list; the checked one follows the saved view.
            dynamic miolo = Ui.Parse(
                "<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>"
                + Xb.Chips("vistaBib", "v", new[] { "Grade", "Lista" }, vista == "lista" ? 1 : 0)
                + "</ContentControl>");
            for (int i = 0; i < 2; i++)
            {
                string modo = i == 0 ? "grade" : "lista";
                dynamic btn = Ui.Achar(miolo, "v" + i);
                btn.Checked += new RoutedEventHandler((o, e) => Ui.Seguro("vista", () =>
                {
                    // Saves the choice and redraws only when the view actually changes.
                    if (vista != modo) { vista = modo; Config.Gravar("bib_vista", modo); Desenhar(); }
                }));
            }
            El("vista").Content = miolo;
        }

        /// <summary>
        /// Capitalizes only the first letter, e.g. "adesivo" becomes "Adesivo"; null or empty gives
        /// "".
        /// </summary>
        private static string Rotulo(string aba) { return string.IsNullOrEmpty(aba) ? "" : char.ToUpperInvariant(aba[0]) + aba.Substring(1); }
        /// <summary>
        /// Bordered centered message used for the loading, empty and no-result states.
        /// </summary>
        private static string Vazio(string t) { return "<Border xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='10' Padding='14'><TextBlock Text='" + Ui.Esc(t) + "' Foreground='{DynamicResource CorSuave}' FontSize='12.5' TextAlignment='Center' TextWrapping='Wrap'/></Border>"; }

        // A Biblioteca entrega um grupo por cobertura: id + nome + formatos (CDR e o resto).
        private sealed class Fmt { public string Formato; public long Tamanho; }
        /// <summary>
        /// One file group: site id, display name and the formats it offers.
        /// </summary>
        private sealed class Opc
        {
            /// <summary>
            /// Opcao is the shown name; Id is sent as the g parameter of the download route and
            /// ends up in the record keys.
            /// </summary>
            public string Id, Opcao;
            public List<Fmt> Formatos = new List<Fmt>();
        }

        // Baixa a lista de grupos do item. Uma única vez: quem chama no mesmo momento
        // divide a mesma resposta.
        private async void CarregarArquivos(Item it)
        {
            // Fire-and-forget; its effect is the shared cache and the detail column redrawn at the
            // end of BuscarArquivos.
            await GarantirArquivos(it);
        }

        /// <summary>
        /// Under one lock: a cached list returns as a finished task, an in-flight fetch is shared,
        /// otherwise a new fetch starts.
        /// </summary>
        private Task<List<Opc>> GarantirArquivos(Item it)
        {
            lock (arquivos)
            {
                if (arquivos.ContainsKey(it.Id)) return Task.FromResult(arquivos[it.Id]);
                if (buscando.TryGetValue(it.Id, out var ja)) return ja;
                // A new attempt clears the previous error, so the detail column shows loading
                // rather than the old message.
                erroArquivos.Remove(it.Id);
                // The synchronous start of BuscarArquivos runs under this lock; Monitor locks are
                // reentrant, so its own locking does not block here.
                var t = BuscarArquivos(it);
                // A task already finished has run its finally, which removes the entry, so adding
                // it now would leave it behind.
                if (!t.IsCompleted) buscando[it.Id] = t;
                return t;
            }
        }

        private async Task<List<Opc>> BuscarArquivos(Item it)
        {
            try
            {
                // The item id is URL-escaped into the p parameter.
                var r = await Chamar("/api/plugin/arquivos.json?p=" + Uri.EscapeDataString(it.Id));
                var lista = LerGrupos(r);
                // Cached even when empty, so an item with no groups is not asked for again until
                // the cache is cleared.
                lock (arquivos) arquivos[it.Id] = lista;
                return lista;
            }
            catch (Exception e)
            {
                // Falha shows the message and returns it, so the detail column can repeat it.
                var msg = Falha("arquivos", e);
                lock (arquivos) erroArquivos[it.Id] = msg;
                // Null tells callers the fetch failed; the error dictionary holds why.
                return null;
            }
            finally
            {
                // Always removes the in-flight marker before redrawing, so the detail column sees
                // the final state.
                lock (arquivos) buscando.Remove(it.Id);
                // Redraws only while the same item object is still selected.
                Ui.Seguro("selecao", () => { if (ReferenceEquals(sel, it)) DesenharSelecao(); });
            }
        }

        // Entrega atual: { grupos: [{ id, nome, formatos: [{ formato, tamanho }] }] }.
        // Grupo sem nome recebe "Cobertura N"; formato repetido no mesmo grupo entra uma vez.
        private static List<Opc> LerGrupos(Dictionary<string, object> r)
        {
            // Reads the grupos array; each group carries its formats.
            var grupos = new List<Opc>();
            foreach (var go in Json.Lista(r, "grupos"))
            {
                var op = new Opc { Id = Json.Texto(go, "id") ?? "", Opcao = (Json.Texto(go, "nome") ?? "").Trim() };
                // Groups without an id cannot be downloaded and are skipped.
                if (op.Id.Length == 0) continue;
                // Numbers unnamed groups by how many were kept before them, e.g. an unnamed group
                // after one kept group becomes "Cobertura 2".
                if (op.Opcao.Length == 0) op.Opcao = "Cobertura " + (grupos.Count + 1);
                foreach (var fo in Json.Lista(go, "formatos"))
                {
                    long t;
                    // A missing or unreadable size becomes 0, which the summary leaves out.
                    long.TryParse(Json.Texto(fo, "tamanho") ?? "0", out t);
                    // Formats are trimmed, stripped of leading dots and lowercased, so ".CDR "
                    // becomes "cdr".
                    string f = (Json.Texto(fo, "formato") ?? "").Trim().TrimStart('.').ToLowerInvariant();
                    // The first entry of a repeated format wins.
                    if (f.Length > 0 && !op.Formatos.Any(x => x.Formato == f))
                        op.Formatos.Add(new Fmt { Formato = f, Tamanho = t });
                }
                grupos.Add(op);
            }
            return grupos;
        }

        /// <summary>
        /// Null means not loaded yet or no item; an empty list means loaded but without groups.
        /// </summary>
        private static List<Opc> OpcoesDe(Item it)
        {
            lock (arquivos) { List<Opc> v; return it != null && arquivos.TryGetValue(it.Id, out v) ? v : null; }
        }

        /// <summary>
        /// The CDR entry of a group, or null when the group offers none.
        /// </summary>
        private static Fmt Cdr(Opc op) { return op.Formatos.FirstOrDefault(f => f.Formato == "cdr"); }

        // Coluna do item escolhido: capa, nome, marca e o resumo das coberturas.
        private void DesenharSelecao()
        {
            // Shown only when the selection belongs to this category and to the current tab.
            bool mostrar = sel != null && sel.Categoria == chave && (aba == null || string.Equals(sel.Aba, aba, StringComparison.OrdinalIgnoreCase));

            // The hint text and the details swap places.
            El("pnSel").Visibility = mostrar ? Visibility.Visible : Visibility.Collapsed;
            try { El("txNada").Visibility = mostrar ? Visibility.Collapsed : Visibility.Visible; } catch { }
            if (!mostrar) return;
            El("txSel").Text = sel.Nome;
            try
            {
                El("txMarcaSel").Text = sel.Marca ?? "";
                // Preview over the category icon; a load failure is logged and leaves the name
                // visible.
                El("imgSel").Content = Ui.Parse("<Grid xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'><Border HorizontalAlignment='Center' VerticalAlignment='Center'>" + Icones.Xaml(Botao(chave)[2], 48, "#4a4743", "#1f1e1c") + "</Border>" + (Uri.IsWellFormedUriString(sel.Img ?? "", UriKind.Absolute) ? "<Image Stretch='Uniform'><Image.Source><BitmapImage UriSource='" + Ui.Esc(sel.Img) + "' DecodePixelWidth='560'/></Image.Source></Image>" : "") + "</Grid>");
            }
            catch (Exception ex) { Log.Erro("item escolhido", ex); }

            // "Carregando…" enquanto o site não responde, o erro guardado, ou o resumo.
            var grupos = OpcoesDe(sel);
            string erro; bool carregando;
            // Error and loading state are read under the same lock as the cache.
            lock (arquivos) { erroArquivos.TryGetValue(sel.Id, out erro); carregando = buscando.ContainsKey(sel.Id); }
            string resumo;
            // Summary cases, e.g. one group "Cobertura 1" with a 3 MB CDR gives "Cobertura 1 · CDR
            // · 3.0 MB"; several groups give "N coberturas · CDR".
            if (grupos == null) resumo = carregando ? "Carregando arquivos..." : (erro != null ? erro + " Clique em Abrir para tentar de novo." : "");
            else if (grupos.Count == 0) resumo = "Os arquivos deste produto ainda não foram enviados.";
            else if (grupos.Count == 1) { var fm = Cdr(grupos[0]); resumo = fm == null ? "Este arquivo não tem versão CDR." : grupos[0].Opcao + " · CDR" + (fm.Tamanho > 0 ? " · " + Tamanho(fm.Tamanho) : ""); }
            else resumo = grupos.Count + " coberturas · CDR";
            // Free items get the tag only once groups exist.
            if (sel.Gratis && grupos != null && grupos.Count > 0) resumo += " · grátis";
            El("txSelSub").Text = resumo;

            // Disabled during a download and while the groups are loading.
            El("btAbrir").IsEnabled = !ocupado && !carregando;
        }

        /// <summary>
        /// Under 1 MiB shows whole KB with at least 1, e.g. 500 bytes gives "1 KB"; above, one
        /// decimal in MB, with the current culture's decimal separator.
        /// </summary>
        private static string Tamanho(long b) { return b < 1048576 ? Math.Max(1, b / 1024) + " KB" : (b / 1048576.0).ToString("0.0") + " MB"; }
        /// <summary>
        /// Category folder under the library root, named by column 3 of its Botoes row, created
        /// when missing.
        /// </summary>
        private static string Pasta(string c) { return Pastas.Criar(Path.Combine(Pastas.Biblioteca, Botao(c)[3])); }

        // Link da loja da categoria; sem link fixo, monta pela rota configurável.
        private static string Loja(string c)
        {
            // The fixed store link wins when the category has one.
            string l = Botao(c)[5];
            if (!string.IsNullOrEmpty(l)) return l;
            string site = (ContaFerramenta.Wix.Site ?? WixConta.SitePadrao).TrimEnd('/');
            // The route comes from the "loja" setting; {chave} is replaced by the escaped key,
            // e.g. key "abc" with the default gives site + "/loja?categoria=abc".
            string rota = Config.Ler("loja", "/loja?categoria={chave}");
            return site + rota.Replace("{chave}", Uri.EscapeDataString(c));
        }

        /// <summary>
        /// Same fallbacks as LerJson: any problem yields an empty dictionary.
        /// </summary>
        private static Dictionary<string, object> LerBaixados()
        {
            try { if (File.Exists(ArqBaixados)) return Json.Ler(File.ReadAllText(ArqBaixados)); }
            catch { }
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Replaces each invalid file-name character with '-', trims spaces and trailing dots, cuts
        /// to 90 characters and falls back to "arquivo" when nothing is left.
        /// </summary>
        private static string Limpo(string s)
        {
            char[] bad = Path.GetInvalidFileNameChars();
            foreach (char c in bad) s = s.Replace(c, '-');
            s = s.Trim().TrimEnd('.');
            if (s.Length > 90) s = s.Substring(0, 90).TrimEnd(' ', '.');
            return s.Length == 0 ? "arquivo" : s;
        }

        /// <summary>
        /// Used by the detail column's open button; with no selection it throws AvisoException with
        /// a short prompt.
        /// </summary>
        private void AbrirSelecionado()
        {
            if (sel == null) throw new AvisoException("Escolha um item.");
            AbrirProduto(sel);
        }

        /// <summary>
        /// Async void wrapper for click handlers; AbrirAsync does the work.
        /// </summary>
        private async void AbrirProduto(Item it)
        {
            await AbrirAsync(it);
        }

        private async Task AbrirAsync(Item it)
        {
            // One open at a time: a click during a download is ignored.
            if (ocupado) return;
            ocupado = true;
            try
            {
                int tent = 0;
                // At most two passes; a second one happens only when the first found that the
                // groups changed on the site.
                while (tent < 2)
                {
                    if (!await AbrirUmaVez(it, tent)) break;
                    tent++; // as coberturas mudaram no site: busca a lista de novo e pergunta outra vez
                }
            }
            finally { ocupado = false; Ui.Seguro("biblioteca", Desenhar); }
        }

        // true = as coberturas do produto mudaram no site na primeira tentativa e vale
        // buscar a lista de novo; em qualquer outro caso, false.
        private async Task<bool> AbrirUmaVez(Item it, int tentativa)
        {
            try
            {
                // On the second pass the cached groups are dropped so the fresh list is fetched.
                if (tentativa > 0)
                    lock (arquivos) arquivos.Remove(it.Id);
                // Redraw disables the open button while the groups load.
                Ui.Seguro("selecao", DesenharSelecao);

                Painel.Status("Buscando os arquivos de " + it.Nome + "...", Estilos.Laranja);

                // Shares a fetch started by a click on the card.
                var grupos = await GarantirArquivos(it);
                // Null means the fetch failed and Falha has already shown why.
                if (grupos == null) return false; // falha já mostrada pelo Falha()
                if (grupos.Count == 0)
                { Painel.Status("Os arquivos deste produto ainda não foram enviados.", Estilos.Vermelho); return false; }

                // Grupo = cobertura/versão. Um só abre direto; vários, pergunta.
                Opc escolhido;
                // A single group opens without asking.
                if (grupos.Count == 1)
                {
                    escolhido = grupos[0];
                }
                else
                {
                    // Clears the status before showing the choice dialog.
                    Painel.Status("", Estilos.Laranja);
                    string lembrado;
                    ultimoGrupo.TryGetValue(it.Id, out lembrado);
                    // Preselects the group chosen last time for this item, or the first one when
                    // it no longer exists (FindIndex -1 raised to 0).
                    int ini = lembrado != null ? Math.Max(0, grupos.FindIndex(o => o.Id == lembrado)) : 0;
                    // Escolha returns -1 when the dialog is cancelled.
                    int n = Escolha(it.Nome, grupos.Select(o => o.Opcao).ToList(), ini);
                    // Any index outside the list ends the attempt without an error.
                    if (n < 0 || n >= grupos.Count) return false;
                    escolhido = grupos[n];
                    // Remembered only in memory for this run.
                    ultimoGrupo[it.Id] = escolhido.Id;
                }

                // Only CDR is downloaded and opened, so a group without it stops here.
                if (Cdr(escolhido) == null)
                { Painel.Status("Este arquivo não tem versão CDR.", Estilos.Vermelho); return false; }

                var bases = LerBaixados();

                // CDR já está na pasta? Abre na hora, sem ir ao site.
                string destino = JaBaixado(it, escolhido, "cdr", bases);
                // No usable local copy: the site is asked for a download link.
                if (destino == null)
                {
                    Painel.Status("Baixando " + it.Nome + (grupos.Count > 1 ? " · " + escolhido.Opcao : "") + "...", Estilos.Laranja);
                    // Route with the escaped item id, group id and the fixed CDR format.
                    string rota = "/api/plugin/download?p=" + Uri.EscapeDataString(it.Id) + "&g=" + Uri.EscapeDataString(escolhido.Id) + "&f=CDR";
                    Dictionary<string, object> r;
                    try { r = await Chamar(rota); }
                    catch (ErroHttp oe) when (oe.Status == 404 && oe.Message == "grupo-inexistente")
                    {
                        Painel.Status(!string.IsNullOrEmpty(oe.Mensagem) ? oe.Mensagem : "As coberturas deste produto mudaram. Escolha de novo.", Estilos.Laranja);
                        lock (arquivos) arquivos.Remove(it.Id);
                        return tentativa == 0;
                    }
                    catch (ErroHttp fe) when (fe.Status == 404 && fe.Message == "formato-inexistente-no-grupo")
                    {
                        Painel.Status("Este arquivo não tem versão CDR.", Estilos.Vermelho);
                        lock (arquivos) arquivos.Remove(it.Id);
                        return false;
                    }
                    // The link is taken from the first of these fields that is present.
                    string url = Json.Texto(r, "url") ?? Json.Texto(r, "link") ?? Json.Texto(r, "downloadUrl") ?? Json.Texto(r, "data.url");
                    if (string.IsNullOrEmpty(url))
                    {
                        Log.Info("download sem url: " + rota + " -> " + Json.Escrever(r));
                        // No link in the reply becomes a 404 error carrying the site's own error
                        // and message texts for Falha.
                        throw new ErroHttp(404, Json.Texto(r, "erro") ?? "O site não mandou o link do arquivo.", true) { Mensagem = Json.Texto(r, "mensagem") };
                    }

                    // Builds the target path and creates its folders before downloading.
                    destino = Destino(it, escolhido, "cdr");
                    await WixConta.BaixarAsync(url, destino, CancellationToken.None, SiteBiblioteca);

                    // Records the download under "itemId|groupId|cdr" with the item's current date
                    // and stamp, which JaBaixado and the badges compare against later.
                    bases[Chave(it, escolhido, "cdr")] = new Dictionary<string, object>
                    {
                        { "caminho", destino },
                        { "data", it.Data },
                        { "atualizado", it.Atualizado },
                        { "nome", escolhido.Opcao },
                        { "grupo", escolhido.Id }
                    };
                    // A failed write only means the file is downloaded again next time.
                    try { File.WriteAllText(ArqBaixados, Json.Escrever(bases)); } catch { }
                    // When this item was flagged as updated, the check reruns so the fresh
                    // download clears the flag.
                    if (Atualizados.Any(x => x.Id == it.Id)) { ConferirAtualizados(); }
                }

                Painel.Status("Abrindo " + it.Nome + "...", Estilos.Laranja);
                dynamic corel = Painel.Corel.App;
                // Opens the local file in the host through its automation object.
                corel.OpenDocument(destino);
                Painel.Status(it.Nome + " aberto no CorelDRAW.", Estilos.Verde);
            }
            catch (Exception e) { Falha("baixar", e); }
            // Only the group-changed branch returns true; success, cancel and errors all end the
            // retry loop.
            return false;
        }

        // Nome da cobertura sem acento, sem espaço e em minúsculo, para comparar.
        private static string Normalizar(string s)
        {
            // Like Sem but also removes whitespace, e.g. "Cobertura 1" becomes "cobertura1", for
            // matching old name-keyed records.
            s = (s ?? "").Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
            var b = new StringBuilder();
            foreach (char c in s)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && !char.IsWhiteSpace(c)) b.Append(c);
            return b.ToString();
        }

        private static string Chave(Item it, Opc op, string fm)
        {
            // Record key, e.g. item "p7", group "g2" and "cdr" give "p7|g2|cdr".
            return it.Id + "|" + op.Id + "|" + fm;
        }

        // Confere se o registro de baixados.json serve para o item de hoje: o arquivo
        // ainda existe, a data não é mais velha que a do site e não há versão nova.
        // As datas do site são comparadas como texto, em ordem ordinal.
        private static string JaBaixado(Item it, Opc op, string fm, Dictionary<string, object> baixados)
        {
            // The baseline is read here because Desatualizado needs it to judge each record.
            var dados = LerJson(ArqBase);
            Func<object, bool> igual = reg =>
            {
                string antes = Json.Texto(reg, "caminho") ?? "";
                // A record whose file was moved or deleted is not reused.
                if (!File.Exists(antes)) return false;

                // A record saved with an older item date than the site now shows is not reused.
                if (string.CompareOrdinal(Json.Texto(reg, "data") ?? "", it.Data) < 0) return false;
                // Even with a current date, a newer site stamp forces a new download.
                return !Desatualizado(it, baixados, dados);
            };

            object achado;
            string chave = Chave(it, op, fm);
            // The group-keyed record is tried first.
            if (baixados.TryGetValue(chave, out achado) && igual(achado))
                return Json.Texto(achado, "caminho");

            // Guardado antes da cobertura ter id: reaproveita pelo nome em vez de baixar de novo.
            string nome = Normalizar(op.Opcao);
            // Iterates a copy because a match adds a new entry to baixados.
            foreach (var kv in baixados.ToList())
            {
                var partes = kv.Key.Split('|');
                // Only three-part keys of this item and format; the middle part is compared as a
                // group name.
                if (partes.Length != 3 || partes[0] != it.Id || partes[2] != fm) continue;
                // Entries that already carry a group id are group-keyed and skipped.
                if (Json.Texto(kv.Value, "grupo") != null) continue;       // já é registro por grupo
                // Names match after Normalizar, so differences of case, accents and spacing are
                // ignored.
                if (Normalizar(partes[1]) != nome) continue;
                if (!igual(kv.Value)) continue;

                // Copies the old record under the new group key, without the atualizado field; the
                // old entry stays in the file.
                baixados[chave] = new Dictionary<string, object>
                {
                    { "caminho", Json.Texto(kv.Value, "caminho") },
                    { "data", Json.Texto(kv.Value, "data") },
                    { "grupo", op.Id },
                    { "nome", op.Opcao }
                };
                // Saves the migrated entry so the next lookup finds it by group id.
                try { File.WriteAllText(ArqBaixados, Json.Escrever(baixados)); } catch { }
                return Json.Texto(kv.Value, "caminho");
            }
            return null;
        }

        private static string Destino(Item it, Opc op, string fm)
        {
            // Layout is category folder / product / group / "product - group.cdr", or without the
            // group level when the group has no name.
            string raiz = Pasta(it.Categoria);
            string ext = "." + fm;
            string prod = Limpo(it.Nome);
            string grupo = string.IsNullOrEmpty(op.Opcao) ? null : Limpo(op.Opcao);
            // The file name joins product and group name before cleaning.
            string arq = Limpo(it.Nome + (grupo != null ? " - " + op.Opcao : ""));

            // Se passou do limite do caminho, corta os nomes primeiro — melhor perder
            // um pedaço do título do que o arquivo.
            Func<string> caer = () => Path.Combine(grupo != null ? Path.Combine(raiz, prod, grupo) : Path.Combine(raiz, prod), arq + ext);
            // Path length limit of 240: the file name is cut first, then the group folder, then
            // the product folder, none below 24 characters, e.g. 20 characters over with an
            // 80-character file name cuts it to 60.
            int excesso = caer().Length - 240;
            if (excesso > 0) arq = Cortar(arq, Math.Max(24, arq.Length - excesso));
            excesso = caer().Length - 240;
            if (excesso > 0 && grupo != null) grupo = Cortar(grupo, Math.Max(24, grupo.Length - excesso));
            excesso = caer().Length - 240;
            if (excesso > 0) prod = Cortar(prod, Math.Max(24, prod.Length - excesso));

            string destino = caer();
            // Creates the final folder so the download can write into it.
            Pastas.Criar(Path.GetDirectoryName(destino));
            return destino;
        }

        /// <summary>
        /// Cuts to n characters and drops the trailing spaces, dots and dashes the cut may leave.
        /// </summary>
        private static string Cortar(string s, int n) { return s.Length > n ? s.Substring(0, n).TrimEnd(' ', '.', '-') : s; }

        private static void AbrirSite(string url)
        {
            string home = (ContaFerramenta.Wix.Site ?? WixConta.SitePadrao).TrimEnd('/');
            // An empty link opens the site's home page; a failure to start the browser is ignored.
            try { Process.Start(new ProcessStartInfo(string.IsNullOrEmpty(url) ? home : url) { UseShellExecute = true }); } catch { }
        }

        protected override void Ligar()
        {
            // Attached on every Ligar, since the panel body with this button is rebuilt each time.
            Clique("btJanela", () => { AbrirJanela(); Desenhar(); });

            // A tela é montada na primeira vez e depois só reaproveitada:
            // trocar o conteúdo a cada Ligar derrubaria o que estava digitado.
            if (conteudo != null) { Raiz = conteudo; return; }
            // First call only: parses the window XAML and makes it the root of this tool.
            conteudo = Ui.Parse(JanelaXaml());
            Raiz = conteudo;
            // Shared wiring for the new content, done once.
            Comuns.Ligar(conteudo);

            Clique("btEntrar", async () =>
            {
                try
                {
                    Painel.Status("Abrindo o login no navegador...", Estilos.Laranja);
                    // Login happens in the browser; when it completes, the redraw swaps the login
                    // panel for the library.
                    await ContaFerramenta.LoginAsync(CancellationToken.None);
                    Painel.Status("Conta conectada.", Estilos.Verde);
                    Ui.Seguro("biblioteca-login", Desenhar); // troca o painel de Entrar pela biblioteca
                }
                catch (Exception e) { Log.Erro("login biblioteca", e); Painel.Status("Login não concluído: " + e.Message, Estilos.Vermelho); }
            });
            // The empty panel and the header button both open the same store link.
            Clique("btLoja", () => AbrirSite(Loja(chave)));
            Clique("btMais", () => AbrirSite(Loja(chave)));
            // Opens the category folder in Explorer, creating it first through Pasta.
            Clique("btPasta", () => Process.Start("explorer.exe", "\"" + Pasta(chave) + "\""));
            // Resetting the read time forces the next open to refetch too.
            Clique("btAtualizar", () => { lidoEm = DateTime.MinValue; Atualizar(true); });
            // Uses the item in sel; with none, AbrirSelecionado throws its prompt.
            Clique("btAbrir", () => AbrirSelecionado());

            // Filtra enquanto a pessoa digita — sem botão, sem Enter.
            var tb = El("tbBusca");
            // Each keystroke redraws the whole list with the new filter.
            tb.TextChanged += new TextChangedEventHandler((o, e) => Ui.Seguro("busca", Desenhar));
        }

        /// <summary>
        /// Back first clears the search and the selection; with neither set it returns false and
        /// leaves the step to the caller.
        /// </summary>
        public override bool Voltar()
        {
            string busca = "";
            try { busca = ((string)El("tbBusca").Text ?? "").Trim(); } catch { }
            if (sel == null && busca.Length == 0)
            {
                return false;
            }
            sel = null; ultimoClique = null;
            // Clearing the box also fires TextChanged, which redraws on its own.
            try { if (busca.Length > 0) El("tbBusca").Text = ""; } catch { }
            Ui.Seguro("biblioteca", Desenhar);
            return true;
        }
        /// <summary>
        /// Opens the window, reads the disk cache when no catalog is loaded, draws at once, then
        /// fetches from the site only with a session and when the data is missing or over 10
        /// minutes old.
        /// </summary>
        public override void AoAbrir() { AbrirJanela(); ContaFerramenta.Configurar(); if (itens == null) LerCacheDisco(); Desenhar(); if (ContaFerramenta.Wix.TemSessaoSalva) { Atualizar(itens == null || (DateTime.Now - lidoEm).TotalMinutes > 10); } }

        // Pré-busca da biblioteca: quem chama enquanto uma busca está em andamento
        // reusa a mesma Task.
        public static Task PreCarregar()
        {
            // A running fetch is shared; a finished or failed one is replaced by a new one.
            if (carregando != null && !carregando.IsCompleted) return carregando;
            return carregando = CarregarAsync();
        }
        private static async Task CarregarAsync()
        {
            // Errors propagate to the caller; on failure the lists and the disk cache stay as they
            // were.
            var r = await Chamar("/api/plugin/biblioteca.json");
            var resposta = r;
            Converter(resposta);
            // Stamped after a successful conversion; AoAbrir uses it to skip refetches for 10
            // minutes.
            lidoEm = DateTime.Now;
            // Guarda no disco para a próxima abertura já ter a última lista.
            try { File.WriteAllText(ArqCache, Json.Escrever(resposta)); } catch { }
            // The profile, the updated-items check and the timer run on the UI thread after the
            // lists are replaced.
            Ui.NaTela("biblioteca: depois do site", () =>
            {
                var mb = Json.Pegar(resposta, "membro") as Dictionary<string, object>;
                if (mb != null) FotoPerfil.Atualizar(Json.Texto(mb, "nome"), Json.Texto(mb, "email"), Json.Texto(mb, "foto"));
                // Runs after every fresh catalog, so new stamps are compared right away.
                ConferirAtualizados();
                IniciarRelogio();
            });
        }
    }

}
