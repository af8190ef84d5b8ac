/*
 * Deletes or replaces the user's logos and collections, while refusing to touch those that ship
 * with the plugin. PedirExclusao and PedirLogo check ownership and ask for confirmation, then call
 * ExcluirColecao, ExcluirLogo or SubstituirLogo, which check ownership again before changing
 * anything on disk. The current collection comes from chip and the current logo from
 * grade.Selecionado. Deletion goes through ParaLixeira and falls back to a permanent delete.
 * Afterwards the recents file is pruned, the grid is redrawn with Desenhar and a notice is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BriveVo
{
    internal sealed partial class LogoMx : Ferramenta
    {
        private readonly Grade grade = new Grade();
        private string chip = "Todos", letra = "Todas", estilo = "unica";
        private readonly static string[] Letras = { "Todas", "0-9", "A-B", "C-D", "E-F", "G-H", "I-J", "K-L", "M-N", "O-P", "Q-R", "S-T", "U-V", "W-X", "Y-Z" };
        private readonly static string[] Estilos_ = { "original", "unica" };

        // Coleções que o plugin distribui — estas existem sempre, mesmo vazias, e não pertencem ao usuário, então Excluir não se aplica a elas.
        private static HashSet<string> ColecoesDoPlugin()
        {
            // The set ignores case, so a user folder called "geral" is still treated as the
            // plugin's "Geral".
            HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            set.Add("Todos"); set.Add("Recentes"); set.Add("Geral");
            try
            {
                string root = Path.Combine(Pastas.Plugin, "logos_base");
                // Each subfolder name under logos_base counts as a plugin collection. An I/O error
                // here is swallowed and leaves only the three fixed names.
                if (Directory.Exists(root)) foreach (string d in Directory.GetDirectories(root)) set.Add(Path.GetFileName(d));
            }
            catch { }
            return set;
        }

        // Pode excluir se a coleção atual é do usuário e existe de verdade.
        private bool PodeExcluir(string col)
        {
            // The set is rebuilt on each call. A user folder whose name matches a plugin
            // collection can therefore never be deleted.
            if (string.IsNullOrEmpty(col) || ColecoesDoPlugin().Contains(col)) return false;
            return Directory.Exists(Path.Combine(Pastas.Logos, col));
        }

        // Excluir coleção: interrompe com aviso se for coleção do plugin; senão confirma e remove.
        private void PedirExclusao()
        {
            if (!PodeExcluir(chip)) throw new AvisoException("Essa coleção vem com o plugin e não pode ser excluída.");
            // Only .svg files directly inside the folder are counted, for the message: n=1 gives "
            // e 1 logo dela", n=3 gives " e 3 logos dela", and n=0 leaves the clause out.
            int n = Directory.GetFiles(Path.Combine(Pastas.Logos, chip), "*.svg").Length;
            if (Dialogo.Confirmar("Excluir coleção", "Excluir a coleção “" + chip + "”" + (n > 0 ? " e " + n + (n == 1 ? " logo" : " logos") + " dela" : "") + "? Ela vai para a Lixeira do Windows.", "Excluir", "lixeira", true)) ExcluirColecao();
        }

        // Logo do usuário é o que está na pasta Logos; os do plugin vivem em logos_base.
        private static bool DoUsuario(string arq)
        {
            // A null, empty or missing path never counts as the user's.
            if (string.IsNullOrEmpty(arq) || !File.Exists(arq)) return false;
            try
            {
                string dir = Path.GetDirectoryName(arq);
                // A file sitting directly in Logos belongs to the user. Trailing backslashes are
                // trimmed so "X\" and "X" compare equal.
                if (string.Equals(Path.GetFullPath(dir).TrimEnd('\\'), Path.GetFullPath(Pastas.Logos).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)) return true;
                // Otherwise only names are compared: Logos\Geral\a.svg is taken as the plugin's
                // when logos_base\Geral\a.svg exists, whatever the real parent path.
                return !File.Exists(Path.Combine(Pastas.Plugin, "logos_base", Path.GetFileName(dir), Path.GetFileName(arq)));
            }
            catch { return false; }
        }

        // Substituir: coloca no lugar deste logo o logo vetor que está selecionado no CorelDRAW, mantendo o nome. Se ainda não há seleção, avisa.
        private void PedirLogo(string qual)
        {
            string sel = grade.Selecionado;
            if (!DoUsuario(sel)) throw new AvisoException("Esse logo vem com o plugin e não pode ser alterado.");
            string nome = Path.GetFileNameWithoutExtension(sel);
            if (qual == "substituir")
            {
                // With no document or an empty selection, this only shows a notice and returns
                // without throwing, so the user can select something and retry.
                if (!Cdr.TemDoc || Cdr.Selecao().Count == 0) { Dialogo.Avisar("Substituir logo", "Selecione no CorelDRAW o logo novo (em vetor) para pôr no lugar de “" + nome + "” e escolha SUBSTITUIR de novo.", "atualizar"); return; }
                if (Dialogo.Confirmar("Substituir logo", "Substituir “" + nome + "” pelo logo selecionado no CorelDRAW?", "Substituir", "atualizar", false)) SubstituirLogo();
            }
            else if (Dialogo.Confirmar("Excluir logo", "Excluir o logo “" + nome + "”? Ele vai para a Lixeira do Windows.", "Excluir", "lixeira", true)) ExcluirLogo();
        }

        // Move um arquivo ou pasta para a Lixeira do Windows por CAMINHO — funciona até com pasta que tem filhos. False se falhar.
        private static bool ParaLixeira(string caminho, bool pasta)
        {
            try
            {
                // Microsoft.VisualBasic is reached by reflection through its assembly-qualified
                // names. If any of the three types fails to load, the method returns false and the
                // caller deletes permanently.
                Type fs = Type.GetType("Microsoft.VisualBasic.FileIO.FileSystem, Microsoft.VisualBasic, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                Type uiO = Type.GetType("Microsoft.VisualBasic.FileIO.UIOption, Microsoft.VisualBasic, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                Type recO = Type.GetType("Microsoft.VisualBasic.FileIO.RecycleOption, Microsoft.VisualBasic, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                if (fs == null || uiO == null || recO == null) return false;
                // DeleteDirectory also removes a folder that has contents. Failures raised by the
                // call are logged under "lixeira" and reported as false.
                fs.GetMethod(pasta ? "DeleteDirectory" : "DeleteFile", new[] { typeof(string), uiO, recO }).Invoke(null, new object[] { caminho, Enum.Parse(uiO, "OnlyErrorDialogs"), Enum.Parse(recO, "SendToRecycleBin") });
                return true;
            }
            catch (Exception e) { Log.Erro("lixeira", e); return false; }
        }

        private void ExcluirLogo()
        {
            string sel = grade.Selecionado;
            // Ownership is checked again because this method reads the selection on its own,
            // separately from PedirLogo.
            if (!DoUsuario(sel)) throw new AvisoException("Esse logo vem com o plugin e não pode ser excluído.");
            string nome = Path.GetFileNameWithoutExtension(sel);
            bool lixo = ParaLixeira(sel, false);
            if (!lixo) { if (File.Exists(sel)) File.Delete(sel); }
            // Only this exact path is dropped from the recents list. A failed write is ignored, so
            // the list can go stale.
            List<string> rec = Recentes(); rec.Remove(sel);
            try { File.WriteAllLines(ArqRecentes, rec); } catch { }
            // The selection is cleared before Desenhar, so the redraw does not point at the
            // deleted file.
            grade.Selecionado = null;
            El("txSel").Text = "Clique num logo para escolher; clique duplo insere no CorelDRAW.";
            Desenhar();
            Aviso("Logo “" + nome + "” excluído" + (lixo ? " (está na Lixeira)." : "."), true);
        }

        private void SubstituirLogo()
        {
            string sel = grade.Selecionado;
            if (!DoUsuario(sel)) throw new AvisoException("Esse logo vem com o plugin e não pode ser substituído.");
            Cdr.ExigirDoc();
            List<object> objs = Cdr.Selecao();
            if (objs.Count == 0) throw new AvisoException("Selecione no CorelDRAW o vetor novo.");
            // A single bitmap anywhere in the selection rejects the whole replacement.
            foreach (dynamic o in objs) if (Cdr.TemBitmap(o)) throw new AvisoException("A seleção tem imagem (bitmap). A biblioteca guarda só vetores.");
            // Tick count gives each temporary export a distinct name.
            string novo = Path.Combine(Pastas.Temp, "subst_" + DateTime.Now.Ticks + ".svg");
            bool ok;
            // The export runs inside a Cdr.Mm scope that is disposed as soon as it returns.
            using (new Cdr.Mm()) ok = Cdr.SvgDaSelecao(objs, novo, 100, null, 0);
            if (!ok || Svg.Arquivo(novo).Vazio) throw new AvisoException("Não consegui ler o vetor da seleção.");
            // The old file is overwritten in place, so the logo keeps its name and path. Removing
            // the temporary file is best effort.
            File.Copy(novo, sel, true);
            try { File.Delete(novo); } catch { }
            Desenhar();
            Aviso("Logo “" + Path.GetFileNameWithoutExtension(sel) + "” substituído.", true);
        }

        private void ExcluirColecao()
        {
            string col = chip;
            if (!PodeExcluir(col)) throw new AvisoException("Essa coleção vem com o plugin e não pode ser excluída.");
            string pasta = Path.Combine(Pastas.Logos, col);
            bool lixo = ParaLixeira(pasta, true);
            if (!lixo) { if (Directory.Exists(pasta)) Directory.Delete(pasta, true); }
            // Any recent entry whose file is gone is removed, which covers every logo of the
            // deleted collection.
            List<string> rec = Recentes(); rec.RemoveAll(delegate(string f) { return !File.Exists(f); });
            try { File.WriteAllLines(ArqRecentes, rec); } catch { }
            chip = "Todos";
            Desenhar();
            Aviso("Coleção “" + col + "” excluída" + (lixo ? " (está na Lixeira)." : "."), true);
        }

        private readonly Dictionary<string, bool> monoCache = new Dictionary<string, bool>();
    }
}
