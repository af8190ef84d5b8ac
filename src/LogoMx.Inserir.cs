/*
 * Filters logos by initial letter, imports a chosen logo file into the open document and creates
 * named collection folders. Inserting needs an open document and works inside one undo step: it
 * imports the logo, greys it when needed, scales it, centres it on the screen, then names and
 * selects it. After that it moves the file to the front of a recent-files list of at most 24
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace BriveVo
{
    internal sealed partial class LogoMx : Ferramenta
    {
        /// <summary>
        /// limpandoBusca is true only while the box is being cleared, and finally resets it even if
        /// the lookup throws.
        /// </summary>
        private void LimparBusca() { limpandoBusca = true; try { El("tbBusca").Text = ""; } catch { } finally { limpandoBusca = false; } }

        private bool NaLetra(string nome)
        {
            if (letra == "Todas") return true;
            string n = (nome ?? "").TrimStart();
            char p = n.Length > 0 ? char.ToUpperInvariant(n[0]) : ' ';
            if (letra == "0-9") return p >= '0' && p <= '9';
            // A range like "A-C" is bounded by its first and last chars, so "banana" passes ('B').
            // An empty name becomes ' ', which sits below digits and letters.
            return p >= letra[0] && p <= letra[letra.Length - 1];
        }

        private void Inserir(Grade.Item it)
        {
            Cdr.ExigirDoc();
            if (!File.Exists(it.Arquivo)) throw new AvisoException("Arquivo do logo não encontrado.");
            List<string> lembrar;
            double l, a;
            using (new Cdr.Mm())
            using (new Cdr.Desfazer("Logo mx"))
            {
                double cx, cy; Cdr.CentroTela(out cx, out cy);
                dynamic objLogo = Cdr.Importar(it.Arquivo);
                if (objLogo == null) throw new AvisoException("Não consegui importar o logo.");
                dynamic obj = objLogo;
                Cdr.Caixa(obj, out double _, out double _, out a, out l);
                // A zero or negative size means the import brought in nothing usable.
                if (a <= 0 || l <= 0) throw new AvisoException("O logo importado está vazio.");

                // "-mono": reduz o logo inteiro a 50% de cinza.
                if (Mono(it.Arquivo))
                {
                    try { PintarCinza(obj); }
                    catch (Exception e) { Log.Erro("logo cinza", e); }
                }

                // encaixa pelo maior lado, preservando a proporção.
                double s = Cdr.PxParaMm(1000.0) / Math.Max(l, a);
                obj.Stretch(s, s, true);
                // Measures again because stretching changed the size and origin, then moves the
                // box centre onto the screen centre taken before the import.
                Cdr.Caixa(obj, out double ox, out double oy, out a, out l);
                obj.Move(cx - (ox + a / 2.0), cy - (oy + l / 2.0));
                obj.Name = "Logo MX - " + NomeVisivel(it.Nome);
                Cdr.Doc.ClearSelection(); objLogo.CreateSelection();
            }
            // Runs only if the undo scope closed without throwing. Remove then Insert(0) keeps one
            // entry per file, with the newest first.
            lembrar = Recentes();
            lembrar.Remove(it.Arquivo);
            lembrar.Insert(0, it.Arquivo);
            if (lembrar.Count > 24) lembrar.RemoveRange(24, lembrar.Count - 24);
            try { File.WriteAllLines(ArqRecentes, lembrar); } catch { }
            // Sizes are divided by 10 to show centimetres.
            Aviso("Logo " + NomeVisivel(it.Nome) + (Mono(it.Arquivo) ? " (cinza 50%)" : "") + " inserido em vetor (" + Ui.Br(a / 10, "0.0") + " × " + Ui.Br(l / 10, "0.0") + " cm).", true);
        }

        private void NovaColecao()
        {
            string nome = null;
            // The callback rejects input by throwing AvisoException. A false result stops here
            // without creating anything.
            if (!Dialogo.Abrir("Nova coleção", "Dê um nome para a sua coleção de logos.",
                Xb.Um(Xb.Rot("Nome", null), "<TextBox Name='dlgFoco'/>"), "Criar coleção", "pasta_nova", false, null, r =>
                {
                    nome = Limpar((string)Ui.Achar(r, "dlgFoco").Text);
                    if (nome.Length == 0) throw new AvisoException("Dê um nome à coleção.");
                    if (Directory.Exists(Path.Combine(Pastas.Logos, nome))) throw new AvisoException("Já existe uma coleção com esse nome.");
                }, false)) return;
            Pastas.Criar(Path.Combine(Pastas.Logos, nome)); chip = nome; Desenhar(); Aviso("Coleção " + nome + " criada.", true);
        }

        internal static string Limpar(string s)
        {
            s = (s ?? "").Trim();
            // Invalid file-name chars become spaces, so "Marcas/2" turns into "Marcas 2", and null
            // gives an empty string.
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, ' ');
            return s.Trim();
        }
    }
}
