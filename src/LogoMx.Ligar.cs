/*
 * Wires up the logo tool's window and builds its catalog from SVG files on disk. Ligar binds
 * buttons, grid callbacks and search once, then reuses the parsed content on later calls. AoAbrir
 * copies bundled logos the first time, redraws, and syncs the site catalog. Colecoes groups files
 * by folder, Achar rebuilds one item from its path, and Recentes caches recent paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class LogoMx : Ferramenta
    {
        protected override void Ligar()
        {
            Clique("btJanela", () => { AbrirJanela(); Semear(); Desenhar(); });
            // Returning here when the content already exists keeps the grid and button handlers
            // below from being attached a second time.
            if (conteudo != null) { Raiz = conteudo; return; }
            conteudo = Ui.Parse(JanelaXaml());
            Raiz = conteudo; Comuns.Ligar(conteudo);
            // Replace and delete hints appear only for files that DoUsuario accepts, the same test
            // the context menu uses.
            grade.AoClicar = it => { El("txSel").Text = it.Nome + " · clique duplo insere no CorelDRAW" + (DoUsuario(it.Arquivo) ? " · botão direito: substituir ou excluir" : ""); Desenhar(); };
            grade.AoDuplo = it => Inserir(it);
            grade.CorMiniatura = null;
            Clique("btInserir", () => { var it = Achar(grade.Selecionado); if (it is null) throw new AvisoException("Escolha um logo."); Inserir(it); });
            Clique("btDaSelecao", SalvarLogo);
            Clique("btColecao", NovaColecao);
            // Only user files get a menu; each entry first selects the item and redraws so
            // PedirLogo acts on that item.
            grade.Menu = it => DoUsuario(it.Arquivo) ? new List<Tuple<string, string, Action, bool>> { Tuple.Create<string, string, Action, bool>("Substituir pela seleção", "atualizar", () => { grade.Selecionado = it.Chave; Desenhar(); PedirLogo("substituir"); }, false), Tuple.Create<string, string, Action, bool>("Excluir logo", "lixeira", () => { grade.Selecionado = it.Chave; Desenhar(); PedirLogo("excluir"); }, true) } : null;
            var tb = El("tbBusca");
            // Typing resets the letter filter to "Todas"; changes are ignored while limpandoBusca
            // is set.
            TextChangedEventHandler onBusca = delegate { Ui.Seguro("busca", () => { if (limpandoBusca) return; letra = "Todas"; Desenhar(); }); };
            tb.TextChanged += onBusca;
        }

        public override void AoAbrir()
        {
            AbrirJanela(); Semear(); Desenhar();
            CatalogoSite.Sincronizar("logo", () => Ui.Seguro("logos-site", new Action(Desenhar)));
        }

        private void Semear()
        {
            try
            {
                string pasta = Pastas.Logos, marca = Path.Combine(pasta, ".rastro_v25"), baseLogos = Path.Combine(Pastas.Plugin, "logos_base");
                // The marker file makes seeding run once; nothing happens if the bundled folder is
                // missing.
                if (!Directory.Exists(baseLogos) || File.Exists(marca)) return;
                foreach (var dir in Directory.GetDirectories(baseLogos))
                {
                    var dest = Pastas.Criar(Path.Combine(pasta, Path.GetFileName(dir)));
                    foreach (var f in Directory.GetFiles(dir)) File.Copy(f, Path.Combine(dest, Path.GetFileName(f)), true);
                }
                // The marker is written only after every copy succeeds, so a logged failure leaves
                // seeding to retry on the next open.
                File.WriteAllText(marca, "1");
            }
            catch (Exception err) { Log.Erro("semear logos", err); }
        }

        private List<string> Recentes()
        {
            if (recentes is null)
            {
                recentes = new List<string>();
                // Paths no longer on disk are dropped, and a read error leaves the list empty; the
                // result is cached.
                try { if (File.Exists(ArqRecentes)) recentes = File.ReadAllLines(ArqRecentes).Where(File.Exists).ToList(); }
                catch { }
            }
            return recentes;
        }

        private Dictionary<string, List<Grade.Item>> Colecoes()
        {
            var r = new Dictionary<string, List<Grade.Item>>();
            var pasta = Pastas.Logos;
            var dirs = new List<string> { pasta };
            dirs.AddRange(Directory.GetDirectories(pasta).OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
            foreach (var dir in dirs)
            {
                var nome = dir == pasta ? "Geral" : Path.GetFileName(dir);
                var itens = Directory.GetFiles(dir, "*.svg").OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                    .Select(f => new Grade.Item { Chave = f, Arquivo = f, Nome = NomeVisivel(Path.GetFileNameWithoutExtension(f)), Cor = Mono(f) ? "#9D9D9C" : null }).ToList();
                // The root "Geral" appears only when it holds SVGs, but subfolders are kept even
                // when empty.
                if (itens.Count > 0 || dir != pasta) r[nome] = itens;
            }
            return r;
        }

        private Grade.Item Achar(string chave)
        {
            // A null or missing path gives null, which the insert button turns into "Escolha um
            // logo."
            if (chave is null || !File.Exists(chave)) return null;
            return new Grade.Item { Chave = chave, Arquivo = chave, Nome = NomeVisivel(Path.GetFileNameWithoutExtension(chave)), Cor = Mono(chave) ? "#9D9D9C" : null };
        }
    }
}
