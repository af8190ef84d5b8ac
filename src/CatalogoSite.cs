using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BriveVo
{
    // Catálogo baixado do próprio site: a cada sincronização o plugin baixa os itens que a
    // máquina/conta pode usar.
    //
    // CONTRATO.
    //   GET /api/plugin/catalogo.json?maquina=<id>&v=<versão do plugin>
    //     → { itens:[ … ], colecoes:[{ chave, nome }] } — cada item:
    //         { id, tipo, nome, marca?, colecao?, sub?, versao, img?, url?, liberado, arquivos? }
    //         tipo: "logo" | "numero"; liberado: false/0/"não" = esta conta/máquina não pode.
    //   GET /api/plugin/catalogo/arquivo?p=<id>&maquina=<id>
    //     → { arquivos:[{ nome?, url }] } (aceita ainda "url" único)
    // Regras:
    //   · falha ao ler o catálogo = nada é mexido
    //   · versão igual, mesma pasta e arquivos no disco = pula; senão baixa de novo
    //   · arquivo que já existe e é de outro item = o do catálogo grava ao lado, com outro
    //     nome, sem apagar nada de ninguém
    //   · um baixando por vez; aoTerminar é chamado quando algo mudou
    internal static class CatalogoSite
    {
        // um catálogo por vez — duas sincronizações não podem baixar o mesmo arquivo ao
        // mesmo tempo
        private static readonly SemaphoreSlim umDeCada = new SemaphoreSlim(1, 1);

        internal sealed class Item
        {
            public string Id, Tipo, Nome, Marca, Colecao, Sub, Versao, Img, Url;
            public bool Liberado;
            /// <summary>
            /// Holds bare file names only, without the collection/style path.
            /// </summary>
            public List<string> Arquivos = new List<string>();
        }

        /// <summary>
        /// When set, these replace the machine id, the site request and the download.
        /// </summary>
        internal static string MaquinaTeste;
        internal static Func<string, Task<Dictionary<string, object>>> PedirTeste;
        internal static Func<string, string, Task> BaixarTeste;

        private static string Maquina { get { return MaquinaTeste ?? Licenca.Maquina ?? ""; } }
        // Estado que sobrevive entre sessões: ficheiro único dentro da pasta de dados.
        private static string Estado
        {
            // Versions, file owners and folders all live in this one file, and each reader parses
            // it separately.
            get { return Path.Combine(Pastas.Dados, "catalogo_site.json"); }
        }

        private static string ComMaquina(string rota)
        {
            string s = rota.IndexOf('?') >= 0 ? "&" : "?";
            // Appends with "&" when the route already has a query:
            // "/api/plugin/catalogo/arquivo?p=7" becomes "…?p=7&maquina=…&v=…". The machine id is
            // escaped, and a missing one goes out empty.
            return rota + s + "maquina=" + Uri.EscapeDataString(Maquina) + "&v=" + Uri.EscapeDataString("1.0.23");
        }

        private static async Task<Dictionary<string, object>> Pedir(string rota)
        {
            if (PedirTeste != null) return await PedirTeste(rota);
            return await ContaFerramenta.Wix.SiteAsync(rota,
                System.Threading.CancellationToken.None, BibliotecaSite.SiteBiblioteca);
        }
        private static async Task Baixar(string url, string destino)
        {
            if (BaixarTeste != null) { await BaixarTeste(url, destino); return; }
            await WixConta.BaixarAsync(url, destino, System.Threading.CancellationToken.None, BibliotecaSite.SiteBiblioteca);
        }

        // Número sin sub/estilo → el estilo sale del NOMBRE del item: es la parte del nombre
        // que SOBRA tras quitar el nombre de la COLECCIÓN ("X ILUSION" con colección X →
        // estilo "ILUSION"). Si el nombre ES la colección: estilo = null y el número queda
        // en el Normal de su colección.
        internal static string EstiloDoNome(string nome, string colecao)
        {
            nome = (nome ?? "").Trim();
            if (nome.Length == 0) return null;
            string col = (colecao ?? "").Trim();
            if (col.Length > 0 && string.Equals(nome, col, System.StringComparison.OrdinalIgnoreCase))
                return null;
            if (col.Length > 0 && nome.StartsWith(col, System.StringComparison.OrdinalIgnoreCase))
            {
                // Separators between collection and style are trimmed, so "X - ILUSION" gives
                // "ILUSION". A name that does not start with the collection is the style as a
                // whole.
                string resto = nome.Substring(col.Length).Trim(' ', '-', '_', '·', '–', '—', '.', ':', '(', ')');
                return resto.Length > 0 ? resto : null;
            }
            return nome;
        }

        // número: Numeros/<coleção ou marca>/<sub>; logo: Logos/<coleção ou marca>
        private static string PastaDestino(Item it)
        {
            if (it.Tipo == "numero")
            {
                // An empty but non-null colecao does not fall back to marca; PastaNome turns it
                // into "Site".
                string colecao = PastaNome(it.Colecao ?? it.Marca, "Site");
                string estilo = PastaNome(it.Sub, "Normal");
                return Pastas.Criar(Path.Combine(Pastas.Numeros, colecao, estilo));
            }
            string pasta = PastaNome(it.Colecao ?? it.Marca, "Site");
            return Pastas.Criar(Path.Combine(Pastas.Logos, pasta));
        }

        private static string PastaPara(Item it, Dictionary<string, List<string>> donos)
        {
            string basePasta = PastaDestino(it);
            // Only numbers get a folder of their own. Logos share the collection folder, and
            // collisions are settled file by file in Livre.
            if (it.Tipo != "numero") return basePasta;
            string outro = DonoDaPasta(basePasta, it.Id, donos);
            if (outro == null) return basePasta;
            // este item cairia numa pasta que já é de OUTRO item → vai para a pasta do
            // próprio NOME: cada um no seu lugar, nada é substituído. Se o próprio nome
            // também colide, vai para "<sub ou nome> (<id>)"
            string coleFolder = Path.GetDirectoryName(basePasta);
            // Example: Numeros/X/Normal already holds files of item 5. Item 7, named "X ILUSION",
            // goes to Numeros/X/X ILUSION. If that folder is also taken or equals the base, it
            // goes to Numeros/X/<sub or name> (7).
            string pelaBase = Path.Combine(coleFolder, PastaNome(it.Nome, "Site"));
            if (string.Equals(pelaBase, basePasta, StringComparison.OrdinalIgnoreCase)
                || DonoDaPasta(pelaBase, it.Id, donos) != null)
                pelaBase = Path.Combine(coleFolder, PastaNome(it.Sub ?? it.Nome, "Normal") + " (" + PastaNome(it.Id, "id") + ")");
            Log.Info("catálogo: número " + it.Id + " (" + it.Nome + ") cairia na pasta \"" + basePasta + "\", que já é do item " + outro + " — gravado em \"" + pelaBase + "\" (nada foi substituído). Mande \"sub\" ou \"estilo\" no item para escolher a pasta.");
            return Pastas.Criar(pelaBase);
        }

        // item do catálogo (≠ id) que já tem arquivo gravado nesta pasta
        private static string DonoDaPasta(string pasta, string id, Dictionary<string, List<string>> donos)
        {
            foreach (KeyValuePair<string, List<string>> kv in donos)
            {
                if (kv.Key == id) continue;
                // Folder ownership is read from the directories of recorded files. Only the exact
                // folder counts, not its subfolders.
                if (kv.Value.Any(m => string.Equals(Path.GetDirectoryName(m), pasta, StringComparison.OrdinalIgnoreCase)))
                    return kv.Key;
            }
            return null;
        }

        // DOIS itens registrados no MESMO arquivo: o arquivo sai do registro dos dois e os do
        // conflito baixam de novo em seguida, cada um no seu lugar. Nada do disco é apagado aqui.
        private static readonly HashSet<string> orfaos = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static HashSet<string> Desembaralhar(Dictionary<string, List<string>> donos)
        {
            var precisamRefazer = new HashSet<string>();
            // orfaos is static and also read by Livre. It is rebuilt on every run, so a path stays
            // orphan only for the sync that found the conflict.
            orfaos.Clear();
            var porArquivo = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, List<string>> kv in donos)
                foreach (string p in kv.Value.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    List<string> l;
                    if (!porArquivo.TryGetValue(p, out l)) porArquivo[p] = l = new List<string>();
                    l.Add(kv.Key);
                }
            foreach (KeyValuePair<string, List<string>> kv in porArquivo.Where(k => k.Value.Count > 1))
            {
                orfaos.Add(kv.Key);
                foreach (string id in kv.Value)
                {
                    precisamRefazer.Add(id);
                    donos[id].RemoveAll(m => string.Equals(m, kv.Key, StringComparison.OrdinalIgnoreCase));
                }
                Log.Info("catálogo: o arquivo \"" + kv.Key + "\" estava registrado para " + kv.Value.Count + " itens (" + string.Join(", ", kv.Value) + "): eles serão baixados de novo, cada um no seu lugar");
            }
            // o que vai ser refeito perde o registro da pasta, para não ser pulado
            foreach (string id in precisamRefazer) pastasBaixadas.Remove(id);
            return precisamRefazer;
        }

        // Lê o catálogo do site. Falha de rede = NÃO tocar em nada (o que já está
        // baixado continua válido), Log.Erro e devolve vazio.
        internal static async Task<List<Item>> Ler()
        {
            var lista = new List<Item>();
            falhouLeitura = false;
            try
            {
                Dictionary<string, object> o = await Pedir(ComMaquina("/api/plugin/catalogo.json"));
                IEnumerable itens = Json.Pegar(o, "itens") as IEnumerable ?? Json.Pegar(o, "items") as IEnumerable;
                // A string is also IEnumerable, so it is excluded here. A reply without a list is
                // not a failure: falhouLeitura stays false, the sync runs with no items and
                // rewrites state with recebidos = 0.
                if (itens == null || itens is string)
                { Log.Info("catálogo: o site respondeu sem a lista \"itens\" (chaves: " + (o != null ? string.Join(", ", o.Keys) : "nenhuma") + ")"); return lista; }
                // "colecoes" — [{chave, nome}]: la COLECCIÓN del item puede llegar como código
                // corto; se resuelve chave→nombre aquí.
                var nombreCol = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (object c in Json.Lista(o, "colecoes"))
                {
                    string ck = Json.Texto(c, "chave"), cn = Json.Texto(c, "nome");
                    if (!string.IsNullOrEmpty(ck) && !string.IsNullOrEmpty(cn)) nombreCol[ck] = cn;
                }
                int n = 0;
                foreach (object entrada in itens)
                {
                    n++;
                    string id = Json.Texto(entrada, "id") ?? Json.Texto(entrada, "_id");
                    object lib = Json.Pegar(entrada, "liberado") ?? Json.Pegar(entrada, "liberada");
                    var it = new Item
                    {
                        Id = id, Tipo = Tipo(Json.Texto(entrada, "tipo")),
                        Nome = Json.Texto(entrada, "nome") ?? Json.Texto(entrada, "name") ?? "",
                        Marca = Json.Texto(entrada, "marca"), Colecao = Json.Texto(entrada, "colecao") ?? Json.Texto(entrada, "coleção"),
                        Sub = Json.Texto(entrada, "sub") ?? Json.Texto(entrada, "estilo") ?? Json.Texto(entrada, "subcolecao")
                            ?? Json.Texto(entrada, "subColecao") ?? Json.Texto(entrada, "sub_colecao") ?? Json.Texto(entrada, "nomeEstilo") ?? Json.Texto(entrada, "variacao"),
                        Versao = VersaoTexto(Json.Pegar(entrada, "versao")),
                        Img = Json.Texto(entrada, "img"),
                        // ausente = liberado: o campo só quita quando VEM falso
                        Liberado = lib == null || Verdade(lib),
                        Url = Json.Texto(entrada, "url")
                    };
                    // A collection not found in "colecoes" keeps the text it came with.
                    string cname; if (!string.IsNullOrEmpty(it.Colecao) && nombreCol.TryGetValue(it.Colecao, out cname)) it.Colecao = cname;
                    if (lib == null)
                        Log.Info("catálogo: item " + id + " (" + it.Nome + ") veio sem o campo \"liberado\": tratado como liberado");
                    foreach (object a in Json.Lista(entrada, "arquivos"))
                    {
                        string nome = a is string ? (string)a : Json.Texto(a, "nome") ?? Json.Texto(a, "name") ?? Json.Texto(a, "arquivo");
                        if (string.IsNullOrEmpty(nome)) continue;
                        // número: caminho "Coleção/Estilo/Arquivo.svg" — o estilo do caminho
                        // preenche "sub" quando falta
                        var partes = nome.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        if (partes.Length > 1 && string.IsNullOrEmpty(it.Sub) &&
                            it.Tipo == "numero")
                            it.Sub = partes[partes.Length - 2];
                        it.Arquivos.Add(partes.Length > 0 ? partes[partes.Length - 1] : nome);
                    }
                    // Número sin sub del sitio igual se ubica
                    if (it.Tipo == "numero" && string.IsNullOrEmpty(it.Sub))
                    {
                        // (a) por el NOMBRE del item...
                        it.Sub = EstiloDoNome(it.Nome, it.Colecao);
                        if (it.Sub != null)
                            Log.Info("catálogo: número " + id + " (" + it.Nome + ") veio sem \"sub\"/\"estilo\": estilo tirado do nome → \"" + it.Sub + "\"");
                        else
                            // (b) ...o el nombre ERA la colección → su sitio es el Normal
                            // de su colección.
                            Log.Info("catálogo: número " + id + " (" + it.Nome + ") veio sem o nome do estilo: vai para \"Normal\" (chaves do item: " + string.Join(", ", ((Dictionary<string, object>)entrada).Keys) + ")");
                    }
                    // n counts every entry, skipped ones too, so the log shows the 1-based
                    // position in the site's list.
                    if (string.IsNullOrEmpty(it.Id)) { Log.Info("catálogo: item " + n + " (" + it.Nome + ") pulado: sem \"id\""); continue; }
                    lista.Add(it);
                }
            }
            catch (Exception ex) { Log.Erro("catalogo", ex); falhouLeitura = true; return new List<Item>(); }
            falhouLeitura = false;
            return lista;
        }
        private static bool falhouLeitura;

        private static string Tipo(string t)
        {
            // "número", "Numeros" and "number" all become "numero". Any other value comes back
            // trimmed and lower-case, and Sincronizar logs it as unknown.
            t = (t ?? "").Trim().ToLowerInvariant().Replace('ú', 'u');
            if (t.StartsWith("logo")) return "logo";          // logo, logos, logotipo
            if (t.StartsWith("numer") || t.StartsWith("number")) return "numero"; // numero, numeros, number
            return t;
        }

        // Entra na grade quando termina: se algo mudou, aoTerminar vai para a tela.
        internal static async void Sincronizar(string tipo, Action aoTerminar)
        {
            // Errors must not escape this async void method; the outer catch logs them.
            bool mudou = false;
            // Waits without a timeout, so a second call queues behind the running one.
            await umDeCada.WaitAsync();
            try
            {
                List<Item> itens = await Ler();
                // The read failed, so this returns before any state is loaded or written. The
                // finally still releases the semaphore, and since mudou is false, aoTerminar is
                // not called.
                if (falhouLeitura) { return; }   // leitura caiu: nada é apagado
                Dictionary<string, string> versoes = LerVersoes();
                Dictionary<string, List<string>> donos = LerDonos();
                // Order matters here. pastasBaixadas must be loaded before Desembaralhar runs,
                // because Desembaralhar removes the conflicting items from it. Loading it
                // afterwards would bring their folders back and let those items be skipped.
                pastasBaixadas = LerPastas(donos);
                HashSet<string> refazer = Desembaralhar(donos);
                int total = itens.Count(x => x.Tipo == tipo), liberados = itens.Count(x => x.Tipo == tipo && x.Liberado);
                Log.Info("catálogo " + tipo + ": " + itens.Count + " item(ns) vieram do site · " + total + " do tipo " + tipo + " · " + liberados + " liberado(s)");
                int baixados = 0;
                foreach (Item it in itens)
                {
                    string rot = it.Id + " (" + it.Nome + ")";
                    if (it.Tipo != tipo)
                    { if (it.Tipo != "logo" && it.Tipo != "numero") Log.Info("catálogo: " + rot + " pulado: tipo \"" + it.Tipo + "\" desconhecido (esperado logo ou numero)"); continue; }  // o outro tipo fica para a outra rodada
                    if (!it.Liberado) { Log.Info("catálogo: " + rot + " pulado: não liberado para esta conta/máquina"); continue; }
                    string pastaCerta = PastaPara(it, donos);
                    string versaoFeita, pastaFeita;
                    bool mesmoDado = versoes.TryGetValue(it.Id, out versaoFeita) && versaoFeita == it.Versao;
                    bool mesmoLugar = pastasBaixadas.TryGetValue(it.Id, out pastaFeita)
                                   && string.Equals(pastaFeita, pastaCerta, StringComparison.OrdinalIgnoreCase);
                    bool temArquivo = DestinoTemArquivo(it, donos, pastaCerta); // apagado na mão ⇒ baixa de novo
                    // An item is skipped only when all four hold: same version text, same folder
                    // as last time, its files still on disk and no mix-up with another item. If
                    // any one fails, the item is downloaded in full.
                    if (mesmoDado && mesmoLugar && temArquivo && !refazer.Contains(it.Id)) { Log.Info("catálogo: " + rot + " pulado: já baixado (versão " + it.Versao + ") em " + pastaCerta); continue; }
                    // o que já estava feito, mas os arquivos não estão mais onde deviam —
                    // "mesma versão" não quer dizer que o disco concorda
                    if (mesmoDado) Log.Info("catálogo: " + rot + " baixado de novo (mesma versão " + it.Versao + "): " + (refazer.Contains(it.Id) ? "arquivos estavam misturados com outro item" : (!mesmoLugar ? "pasta mudou (" + (pastaFeita ?? "sem registro") + " → " + pastaCerta + ")" : "arquivos não estão na pasta")));
                    try
                    {
                        // Version and folder are recorded only when BaixarItem returns true. An
                        // item that failed keeps its old version and is tried again next sync.
                        if (await BaixarItem(it, donos, versoes.ContainsKey(it.Id), pastaCerta))
                        { versoes[it.Id] = it.Versao; pastasBaixadas[it.Id] = pastaCerta; mudou = true; baixados++; Log.Info("catálogo: " + rot + " baixado (versão " + it.Versao + ") em " + pastaCerta); }
                    }
                    catch (Exception ex) { Log.Erro("catalogo item " + it.Id, ex); }
                }
                // State is written even when nothing changed. It keeps versions of both types and
                // of items no longer in the catalogue, since versoes was loaded whole.
                GravarVersoes(versoes, itens.Count, donos);
                Log.Info("catálogo " + tipo + ": " + baixados + " baixado(s) agora");
            }
            catch (Exception ex) { Log.Erro("catalogo sincronizar", ex); }
            finally
            {
                umDeCada.Release();
                // aoTerminar goes to the UI after the semaphore is released, and only when at
                // least one item was downloaded.
                if (mudou && aoTerminar != null) Ui.NaTela("catálogo: redesenhar", aoTerminar);
            }
        }

        private static async Task<bool> BaixarItem(Item it, Dictionary<string, List<string>> donos, bool jaBaixadoAntes, string destino)
        {
            string rot = it.Id + " (" + it.Nome + ")";
            // o endereço dos arquivos vem num GET próprio do item
            Dictionary<string, object> r = null;
            try { r = await Pedir(ComMaquina("/api/plugin/catalogo/arquivo?p=" + Uri.EscapeDataString(it.Id))); }
            catch (Exception ex) { Log.Erro("catálogo: " + rot + " pedir arquivo", ex); }
            var pares = new List<KeyValuePair<string, string>>();     // nome → url
            if (r != null)
                foreach (object a in Json.Lista(r, "arquivos"))
                {
                    string url; string nome = null;
                    if (a is string) url = (string)a;
                    else { url = Json.Texto(a, "url") ?? Json.Texto(a, "link") ?? Json.Texto(a, "download") ?? Json.Texto(a, "href");
                           nome = Json.Texto(a, "nome") ?? Json.Texto(a, "name") ?? Json.Texto(a, "arquivo"); }
                    if (!string.IsNullOrEmpty(url)) pares.Add(new KeyValuePair<string, string>(nome, url));
                }
            string url0 = r != null ? (Json.Texto(r, "url") ?? Json.Texto(r, "link") ?? Json.Texto(r, "download")) : null;
            // Precedence runs from the "arquivos" list of the item response, to its "url", to the
            // catalogue's "url". A failed item request leaves r null, and only the catalogue url
            // remains.
            string urlItem = !string.IsNullOrEmpty(url0) ? url0 : it.Url;   // a resposta do item é a fonte; "url" do catálogo é fallback
            if (pares.Count == 0 && !string.IsNullOrEmpty(urlItem))
                pares.Add(new KeyValuePair<string, string>(it.Arquivos.Count > 0 ? it.Arquivos[0] : Limpo(it.Nome) + ".svg", urlItem));
            if (pares.Count == 0) { Log.Info("catálogo: " + rot + " pulado: o site não devolveu endereço do arquivo (chaves da resposta: " + (r != null ? string.Join(", ", r.Keys) : "nenhuma") + ")"); return false; }
            Pastas.Criar(destino);
            List<string> meus; donos.TryGetValue(it.Id, out meus);    // o que ESTE item gravou antes
            var novos = new List<string>();
            int ok = 0, i = 0;
            foreach (KeyValuePair<string, string> par in pares)
            {
                // Unnamed entries are named like this: a single one takes the item name, several
                // get arquivo0.svg, arquivo1.svg… The counter advances only on unnamed entries.
                // For three entries where only the second is named "b", the names are
                // arquivo0.svg, b.svg, arquivo1.svg.
                string crua = !string.IsNullOrEmpty(par.Key) ? par.Key : (pares.Count == 1 ? Limpo(it.Nome) + ".svg" : "arquivo" + (i++) + ".svg");
                string[] partes = crua.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string nome = Limpo(partes.Length > 0 ? partes[partes.Length - 1] : crua);
                // Every file is stored as .svg, so "a.png" becomes "a.png.svg".
                if (!nome.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)) nome += ".svg";
                string alvo = Livre(it, Path.Combine(destino, nome), donos, meus, jaBaixadoAntes);
                try { await Baixar(par.Value, alvo); ok++; novos.Add(alvo); }
                catch (Exception ex) { Log.Erro("catálogo: " + rot + " baixar " + nome, ex); }
            }
            // When nothing downloaded, the old files and this item's record stay untouched.
            if (ok == 0) { Log.Info("catálogo: " + rot + " pulado: nenhum arquivo baixou (ver erros acima)"); return false; }
            // When only some files downloaded, the old files stay and the new ones join the record.
            if (ok < pares.Count) { donos[it.Id] = (meus ?? new List<string>()).Union(novos, StringComparer.OrdinalIgnoreCase).ToList(); Log.Info("catálogo: " + rot + " incompleto: " + (pares.Count - ok) + " arquivo(s) não baixaram (ver erros acima)"); return false; }
            // saíram de novo (outro estilo, outra coleção): apaga o que ESTE item deixou por
            // trás — nunca um arquivo que é de outro item
            if (meus != null)
                foreach (string velho in meus)
                    if (!novos.Any(n => string.Equals(n, velho, StringComparison.OrdinalIgnoreCase)) && !OutroDono(velho, it.Id, donos))
                        try { if (File.Exists(velho)) File.Delete(velho); } catch { }
            // The record is replaced by what this run wrote, so files not in novos are no longer
            // tracked as this item's.
            donos[it.Id] = novos;
            return true;
        }

        // o destino já tem os arquivos DESTE item? Olha primeiro os arquivos que este item
        // gravou; sem registro, cai para os nomes do catálogo ou para a pasta
        private static bool DestinoTemArquivo(Item it, Dictionary<string, List<string>> donos, string d)
        {
            try
            {
                List<string> mios;
                if (donos.TryGetValue(it.Id, out mios) && mios.Count > 0)
                    return mios.All(m => File.Exists(m) && string.Equals(Path.GetDirectoryName(m), d, StringComparison.OrdinalIgnoreCase));
                if (donos.ContainsKey(it.Id)) return false;   // "tem dono" mas lista vazia: falha seguro
                if (it.Arquivos.Count > 0)
                    return it.Arquivos.All(n => File.Exists(Path.Combine(d, Limpo(n.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) ? n : n + ".svg"))));
                // With no list at all, a number counts as present if the folder holds any .svg,
                // and a logo only if "<name>.svg" exists. Any IO error reads as missing and leads
                // to a new download.
                return it.Tipo == "numero" ? Directory.GetFiles(d, "*.svg").Length > 0
                                           : File.Exists(Path.Combine(d, Limpo(it.Nome) + ".svg"));
            }
            catch { return false; }
        }

        // se o que está no disco não é daquele item, o do catálogo entra ao lado do antigo
        // (com outro nome), jamais por cima dele
        // meus = arquivos que este item já tem registrados.
        private static string Livre(Item it, string p, Dictionary<string, List<string>> donos, List<string> meus, bool jaBaixadoAntes)
        {
            if (!File.Exists(p)) return p;                                                      // arquivo novo: grava normal
            if (meus != null && meus.Any(m => string.Equals(m, p, StringComparison.OrdinalIgnoreCase))) return p; // mesmo item atualizando
            string dono = DonoDe(p, donos);
            // A path in orfaos has just been removed from every record, so no current item owns it
            // and the catalogue file may write over it.
            if (dono == null && orfaos.Contains(p)) return p;                                   // arquivo que estava registrado para vários itens: o do catálogo entra normal
            // The item has a stored version but no recorded files. Writing over the same name
            // keeps a second copy from appearing.
            if (dono == null && jaBaixadoAntes && meus == null) return p;                       // já baixado antes, sem registro de arquivos: sobrescreve, não cria duplicata
            string pasta = Path.GetDirectoryName(p), b = Path.GetFileNameWithoutExtension(p), e = Path.GetExtension(p);
            if (dono != null)
            {
                Log.Info("catálogo: " + it.Id + " (" + it.Nome + ") ia gravar em \"" + p + "\", que é do item " + dono + ": separado pelo nome do item");
                // número não é renomeado pelo nome do item
                var porNome = Path.Combine(pasta, Limpo(it.Nome) + e);
                // A logo that collides with another item's file first tries the item's own name.
                // For example, "logo.svg" owned by item 5 becomes "Marca Y.svg" for an item named
                // "Marca Y". Numbers go straight to a numbered copy.
                if (it.Tipo != "numero" && !string.Equals(porNome, p, StringComparison.OrdinalIgnoreCase)
                    && !File.Exists(porNome)) return porNome;
            }
            // Numbered copies start at (2): "7.svg" becomes "7 (2).svg", then "7 (3).svg". A copy
            // already recorded for this item is reused instead of making another.
            for (int n = 2; n < 1000; n++)                                  // nome (2), nome (3)…
            {
                string candidato = Path.Combine(pasta, b + " (" + n + ")" + e);
                if (!File.Exists(candidato) || (meus != null && meus.Any(m => string.Equals(m, candidato, StringComparison.OrdinalIgnoreCase))))
                { Log.Info("catálogo: " + it.Id + " (" + it.Nome + "): já existe outro \"" + b + e + "\" " + (dono == null ? "seu" : "de outro item do site") + " — gravado como \"" + Path.GetFileName(candidato) + "\" (nada foi substituído)"); return candidato; }
            }
            return p;
        }

        private static string DonoDe(string p, Dictionary<string, List<string>> donos)
        {
            foreach (KeyValuePair<string, List<string>> kv in donos)
                if (kv.Value.Any(m => string.Equals(m, p, StringComparison.OrdinalIgnoreCase))) return kv.Key;
            return null;
        }
        private static bool OutroDono(string p, string id, Dictionary<string, List<string>> donos)
        {
            foreach (KeyValuePair<string, List<string>> kv in donos)
                if (kv.Key != id && kv.Value.Any(m => string.Equals(m, p, StringComparison.OrdinalIgnoreCase))) return true;
            return false;
        }

        // ---------- versões ----------

        // ONDE cada item do catálogo foi gravado: o dono do arquivo só serve para não
        // apagar o que alguém ainda usa — a pasta serve para PULAR o item inteiro quando ele
        // volta igual
        private static Dictionary<string, string> pastasBaixadas = new Dictionary<string, string>();

        private static Dictionary<string, string> LerPastas(Dictionary<string, List<string>> donos)
        {
            var m = new Dictionary<string, string>();
            try
            {
                if (File.Exists(Estado))
                {
                    Dictionary<string, object> o = Json.Pegar(Json.Ler(File.ReadAllText(Estado)), "pastas") as Dictionary<string, object>;
                    if (o != null) foreach (KeyValuePair<string, object> kv in o)
                    { string p = Convert.ToString(kv.Value); if (!string.IsNullOrEmpty(p)) m[kv.Key] = p; }
                }
            }
            catch { }
            // estado sem "pastas": reconstrói pelo QUE FOI GRAVADO — as pastas do que já
            // foi baixado
            foreach (KeyValuePair<string, List<string>> kv in donos)
                if (!m.ContainsKey(kv.Key) && kv.Value.Count > 0)
                    m[kv.Key] = Path.GetDirectoryName(kv.Value[0]);
            return m;
        }

        private static Dictionary<string, List<string>> LerDonos()
        {
            var m = new Dictionary<string, List<string>>();
            try
            {
                if (!File.Exists(Estado)) return m;
                Dictionary<string, object> o = Json.Pegar(Json.Ler(File.ReadAllText(Estado)), "arquivos") as Dictionary<string, object>;
                if (o != null) foreach (KeyValuePair<string, object> kv in o)
                {
                    var l = kv.Value as IEnumerable;
                    // A string value is IEnumerable too, so only real lists are taken. Null and
                    // empty entries are dropped.
                    if (l != null && !(kv.Value is string))
                        m[kv.Key] = l.Cast<object>().Select(x => Convert.ToString(x)).Where(x => !string.IsNullOrEmpty(x)).ToList();
                }
            }
            catch { }
            return m;
        }

        private static Dictionary<string, string> LerVersoes()
        {
            var m = new Dictionary<string, string>();
            try
            {
                if (!File.Exists(Estado)) return m;
                Dictionary<string, object> o = Json.Pegar(Json.Ler(File.ReadAllText(Estado)), "versoes") as Dictionary<string, object>;
                if (o != null) foreach (KeyValuePair<string, object> kv in o) m[kv.Key] = VersaoTexto(kv.Value);
            }
            catch { }
            return m;
        }

        private static void GravarVersoes(Dictionary<string, string> d, int recebidos = -1, Dictionary<string, List<string>> donos = null)
        {
            try
            {
                var vers = new Dictionary<string, object>();
                foreach (KeyValuePair<string, string> kv in d) vers[kv.Key] = kv.Value;
                var o = new Dictionary<string, object> { { "versoes", vers }, { "lidoEm", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) } };
                // When no donos is passed, the file list is read back from disk so that a save
                // never drops it.
                if (donos == null) donos = LerDonos();
                var arquivos = new Dictionary<string, object>();
                foreach (KeyValuePair<string, List<string>> kv in donos) arquivos[kv.Key] = kv.Value.Cast<object>().ToList();
                o["arquivos"] = arquivos;
                var pastas = new Dictionary<string, object>();
                foreach (KeyValuePair<string, string> kv in pastasBaixadas) pastas[kv.Key] = kv.Value;
                o["pastas"] = pastas;
                if (recebidos >= 0) o["recebidos"] = recebidos;   // distingue "nada liberado" de "catálogo do site está vazio"
                File.WriteAllText(Estado, Json.Escrever(o));
            }
            catch (Exception ex) { Log.Erro("catalogo estado", ex); }
        }

        // o site manda "versao" como número; comparar texto não basta (1 vs 1.0)
        private static string VersaoTexto(object v)
        {
            if (v == null) return "";
            // Examples: 1 gives "1", 1.0 gives "1" and 1.5 gives "1.5", so 1 and 1.0 compare
            // equal. A version sent as text, like "1.0", is only trimmed and does not equal the
            // number 1.
            if (v is int || v is long || v is short) return Convert.ToString(v, CultureInfo.InvariantCulture);
            if (v is decimal) v = (double)(decimal)v;
            if (v is float) v = (double)(float)v;
            if (v is double)
            { double x = (double)v; return double.IsInfinity(x) || double.IsNaN(x) || x != Math.Floor(x) ? x.ToString(CultureInfo.InvariantCulture) : ((long)x).ToString(CultureInfo.InvariantCulture); }
            return (Convert.ToString(v, CultureInfo.InvariantCulture) ?? "").Trim();
        }
        private static bool Verdade(object v)
        {
            if (v is bool) return (bool)v;
            string s = Convert.ToString(v, CultureInfo.InvariantCulture);
            // The comparison is case-sensitive. Anything other than true, "true", "1" or "sim"
            // counts as not liberado, including "True" and "yes".
            return s == "true" || s == "1" || s == "sim";
        }
        private static string PastaNome(string s, string padrao) { s = (s ?? "").Trim(); return s.Length > 0 ? Limpo(s) : padrao; }
        private static string Limpo(string s)
        {
            s = s ?? "";
            // Invalid file-name characters become '-' and trailing dots are removed. The name is
            // cut to 90 characters, and an empty result becomes "arquivo". Example: "A/B:C."
            // becomes "A-B-C".
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '-');
            s = s.Trim().TrimEnd('.');
            if (s.Length > 90) s = s.Substring(0, 90).TrimEnd(' ', '.');
            return s.Length > 0 ? s : "arquivo";
        }
    }
}
