/*
 * Manages number styles, each a folder of per-digit SVG files 0.svg to 9.svg under Pastas.Numeros.
 * It deletes a collection or subcollection, saves a recoloured copy of the selected style, and
 * replaces a style's digits with ten shapes selected in CorelDRAW. Deletion and replacement first
 * refuse paths for which DoPlugin is true. Each action confirms through Dialogo, writes or removes
 * files, updates the shared selection fields colecao and sub, redraws with Desenhar and reports
 * with Aviso. Recolouring uses the troca map of pending colour swaps through RecolorirTexto.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BriveVo
{
    /// <summary>Estilos de número (10 dígitos em SVG): coleções, estilos, cores, excluir e substituir.</summary>
    internal sealed partial class NumerosMx : Ferramenta
    {
        // ================================================================ excluir coleção ou subcoleção
        void Excluir(string col, string sb)
        {
            // A null sb targets the whole collection; otherwise the subcollection folder inside
            // it.
            string caminho = sb == null ? col : Path.Combine(col, sb);
            if (DoPlugin(caminho)) throw new AvisoException("Essa coleção vem com o plugin e não pode ser excluída.");
            string pasta = Path.Combine(Pastas.Numeros, caminho);
            // A missing folder ends the call silently, with no dialog and no redraw.
            if (!Directory.Exists(pasta)) return;
            string o = sb == null ? "a coleção “" + col + "”" : "a subcoleção “" + sb + "” de " + col;
            if (!Dialogo.Confirmar(sb == null ? "Excluir coleção" : "Excluir subcoleção",
                "Excluir " + o + "? Ela vai para a Lixeira do Windows.", "Excluir", "lixeira", true)) return;
            bool lixeira = false;
            try
            {
                // The Visual Basic file-system types are resolved by reflection. If any of the
                // three cannot be found, lixeira stays false and the folder is deleted permanently
                // below.
                Type fsT = Type.GetType("Microsoft.VisualBasic.FileIO.FileSystem, Microsoft.VisualBasic, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                Type uoT = Type.GetType("Microsoft.VisualBasic.FileIO.UIOption, Microsoft.VisualBasic, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                Type roT = Type.GetType("Microsoft.VisualBasic.FileIO.RecycleOption, Microsoft.VisualBasic, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                if (fsT != null && uoT != null && roT != null)
                {
                    // OnlyErrorDialogs suppresses progress UI, and SendToRecycleBin makes the
                    // deletion recoverable.
                    fsT.GetMethod("DeleteDirectory", new[] { typeof(string), uoT, roT })
                        .Invoke(null, new object[] { pasta, Enum.Parse(uoT, "OnlyErrorDialogs"), Enum.Parse(roT, "SendToRecycleBin") });
                    lixeira = true;
                }
            }
            catch (Exception e) { Log.Erro("excluir numeros", e); }
            // This fallback also runs after a reflection exception that left the folder in place.
            // It deletes recursively and permanently, and the final message then omits the Recycle
            // Bin note.
            if (!lixeira && Directory.Exists(pasta)) Directory.Delete(pasta, true);
            // Deleting a collection clears both selections; deleting a subcollection keeps the
            // collection selected.
            if (sb == null) { colecao = ""; sub = ""; } else { sub = ""; }
            Desenhar();
            Aviso((sb == null ? "Coleção “" + col + "”" : "Subcoleção “" + sb + "”") + " excluída" + (lixeira ? " (está na Lixeira)." : "."), true);
        }

        // ================================================================ cores trocadas + salvar estilo novo
        List<string> CoresDoEstilo() // as cores do estilo selecionado, na ordem em que aparecem (0 a 9)
        {
            var cores = new List<string>();
            // With no style selected, the list is empty.
            if (estilo.Length == 0) return cores;
            var pasta = Path.Combine(Pastas.Numeros, estilo);
            for (int i = 0; i <= 9; i++)
            {
                var p = Path.Combine(pasta, i + ".svg");
                if (!File.Exists(p)) continue;
                // Digit files that are missing are skipped. Duplicates are dropped, so each colour
                // keeps the position of its first appearance.
                foreach (var c in Svg.Arquivo(p).Cores()) if (!cores.Contains(c)) cores.Add(c);
            }
            return cores;
        }

        /// <summary>
        /// Strips a trailing space-and-number and returns the first unused folder name in col. For
        /// example, "Cadernal5 3" becomes base "Cadernal5", and the name returned is "Cadernal5 2"
        /// if that folder is free. A null sb uses "Estilo". Past 998, a time-of-day suffix is used.
        /// </summary>
        static string ProximoNome(string col, string sb) // “Cadernal5 2”, “…3”, …
        {
            string baseNome = Regex.Replace(sb ?? "Estilo", @"\s+\d+$", "");
            for (int i = 2; i < 999; i++) { string n = baseNome + " " + i; if (!Directory.Exists(Path.Combine(Pastas.Numeros, col, n))) return n; }
            return baseNome + " " + DateTime.Now.ToString("HHmmss");
        }

        /// <summary>
        /// Copies every existing digit of the selected style into a new style in the current
        /// collection, applying troca. The source folder is left untouched.
        /// </summary>
        void SalvarComCores()
        {
            string col = colecao, origem = Path.Combine(Pastas.Numeros, estilo);
            string sugestao = ProximoNome(col, sub.Length > 0 ? sub : col);
            // Builds one swatch pair per swap: the original colour (the map key), an arrow, then
            // the new colour (Value.Key).
            string chips = string.Join("", troca.Select(t =>
                "<StackPanel Orientation='Horizontal' Margin='0,0,10,6'><Border Width='16' Height='16' CornerRadius='3' Background='" + t.Key + "'/>"
                + "<TextBlock Text='→' Foreground='{DynamicResource CorSuave}' Margin='5,0'/>"
                + "<Border Width='16' Height='16' CornerRadius='3' Background='" + t.Value.Key + "'/></StackPanel>"));
            string nome = null;
            // The validation callback cleans the name with LogoMx.Limpar and rejects an empty name
            // or one already used in col by throwing AvisoException. If the dialog returns false,
            // nothing is written.
            if (!Dialogo.Abrir("Salvar estilo", "As cores trocadas viram um estilo novo em " + col
                + ", com todos os dígitos de 0 a 9. O estilo " + (sub.Length > 0 ? sub : col) + " continua como está.",
                "<WrapPanel Margin='0,10,0,8'>" + chips + "</WrapPanel>" + Xb.Rot("Nome do estilo novo", null) + "<TextBox Name='dlgFoco' Text='" + Ui.Esc(sugestao) + "'/>",
                "Salvar estilo", "salvar", false, null, new Action<object>(r => { nome = LogoMx.Limpar((string)((dynamic)Ui.Achar(r, "dlgFoco")).Text); if (nome.Length == 0) throw new AvisoException("Dê um nome ao estilo."); if (Directory.Exists(Path.Combine(Pastas.Numeros, col, nome))) throw new AvisoException("Já existe um estilo com esse nome em " + col + "."); }), false)) return;
            string dest = Pastas.Criar(Path.Combine(Pastas.Numeros, col, nome));
            int n = 0;
            for (int i = 0; i <= 9; i++)
            {
                var p = Path.Combine(origem, i + ".svg"); if (!File.Exists(p)) continue;
                // Reads UTF-8 and writes UTF-8 without a BOM. n counts only the digits that
                // actually existed in the source.
                File.WriteAllText(Path.Combine(dest, i + ".svg"), RecolorirTexto(File.ReadAllText(p, Encoding.UTF8), troca), new UTF8Encoding(false)); n++;
            }
            // The new style becomes the selection, and pending swaps are cleared so they are not
            // applied twice.
            sub = nome; troca.Clear(); atualOrig.Clear();
            Desenhar(); CoresSelecao();
            Aviso("Estilo " + col + " · " + nome + " salvo (" + n + " dígitos com as cores novas).", true);
        }

        // cor CMYK por colagem: troca atributos de cor (fill/stroke/stop-color) e as declarações em data-cmyk/style.
        static string RecolorirTexto(string svg, Dictionary<string, KeyValuePair<string, string>> mapa)
        {
            // Matches the opening or self-closing tags of shape and gradient-stop elements. Group
            // 3 keeps a trailing "/" so that self-closing tags stay self-closing.
            string s = Regex.Replace(svg, @"<(path|stop|rect|circle|ellipse|polygon|polyline|line)\b([^>]*?)(/?)>", m =>
            {
                string attrs = m.Groups[2].Value;
                // Each call reads the current attrs, which is reassigned after every call, so the
                // fill, stroke and stop-color rewrites accumulate.
                Func<string, string, string> sub = (attr, cmykAttr) =>
                {
                    // The lookbehind keeps a name such as fill from matching as the tail of a
                    // longer attribute name.
                    var mm = Regex.Match(attrs, @"(?<![\w-])" + attr + @"=""([^""]*)""");
                    if (!mm.Success) return attrs;
                    // Values that Norm cannot read (null) are left unchanged, as are colours
                    // absent from the map.
                    string k = Svg.Desenho.Norm(mm.Groups[1].Value);
                    KeyValuePair<string, string> novo;
                    if (k == null || !mapa.TryGetValue(k, out novo)) return attrs;
                    string novoAttrs = attrs.Remove(mm.Index, mm.Length).Insert(mm.Index, attr + "=\"" + novo.Key + "\"");
                    // Any old CMYK attribute is removed first. A swap to a colour without CMYK
                    // therefore drops stale CMYK data instead of keeping it.
                    if (cmykAttr != null) novoAttrs = Regex.Replace(novoAttrs, @"\s" + cmykAttr + @"=""[^""]*""", "");
                    if (cmykAttr != null && !string.IsNullOrEmpty(novo.Value)) novoAttrs += " " + cmykAttr + "=\"" + novo.Value + "\"";
                    return novoAttrs;
                };
                // stop-color has no CMYK companion attribute.
                attrs = sub("fill", "data-cmyk"); attrs = sub("stroke", "data-cmyk-stroke"); attrs = sub("stop-color", null);
                return "<" + m.Groups[1].Value + attrs + m.Groups[3].Value + ">";
            });
            // This second pass covers CSS declarations, in one pass: each colour is looked up in the
            // map once, so swapping two colours does not collapse them. The map key must appear
            // there literally, ignoring case, so other spellings of the same colour are not changed.
            if (mapa.Count == 0) return s;
            // The case-insensitive dictionary lets a match in any letter case find its replacement
            // colour.
            var css = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var par in mapa) css[par.Key] = par.Value.Key;
            // Keys are regex-escaped and joined as alternatives. Each match is replaced once from
            // the original text, so A→B and B→A do not chain.
            return Regex.Replace(s, @"((?:fill|stroke|stop-color)\s*:\s*)(" + string.Join("|", css.Keys.Select(Regex.Escape)) + ")",
                m => m.Groups[1].Value + css[m.Groups[2].Value], RegexOptions.IgnoreCase);
        }

        // ================================================================ substituir estilo pelos 10 dígitos do CorelDRAW
        void Substituir(string col, string sb)
        {
            if (DoPlugin(Path.Combine(col, sb))) throw new AvisoException("Esse estilo vem com o plugin e não pode ser substituído.");
            // Without an open document, the empty selection leads to the instruction dialog.
            var sel = Cdr.TemDoc ? Cdr.Selecao() : new List<object>();
            if (sel.Count == 0) { Dialogo.Avisar("Substituir estilo", "Selecione no CorelDRAW os dígitos de 0 a 9 lado a lado (agrupe as partes de cada dígito com Ctrl+G) e escolha SUBSTITUIR de novo.", "atualizar"); return; }
            // Clusters splits the selection into per-digit groups. Its order decides which cluster
            // is saved as which digit below.
            List<List<object>> clusters; using (var mm = new Cdr.Mm()) clusters = Clusters(sel);
            // Exactly ten clusters are required; any other count only reports the number found.
            if (clusters.Count != 10) { Dialogo.Avisar("Substituir estilo", "Achei " + clusters.Count + " dígito(s) na seleção. Selecione os 10 dígitos (0 a 9) lado a lado, cada um agrupado.", null); return; }
            if (!Dialogo.Confirmar("Substituir estilo", "Substituir os dígitos de “" + sb + "” (" + col + ") pelos 10 dígitos selecionados no CorelDRAW?", "Substituir", "atualizar", false)) return;
            string dest = Path.Combine(Pastas.Numeros, col, sb);
            using (new Cdr.Mm())
            {
                // larg keeps the largest fourth output of Cdr.Caixa across all ten digits. The
                // same scale is then applied to every digit, so their relative sizes are kept.
                double larg = 0;
                foreach (var cl in clusters)
                {
                    dynamic grupo = Cdr.App.CreateShapeRange(); foreach (var s in cl) grupo.Add((object)s);
                    double x, y, l, a; Cdr.Caixa(grupo, out x, out y, out l, out a); if (a > larg) larg = a;
                }
                // For example, larg 25 gives escala 4.0, and zero falls back to 1.0.
                double escala = larg > 0 ? 100.0 / larg : 1.0;
                // Digit i is written from cluster i, overwriting the existing file of the same
                // name.
                for (int i = 0; i < 10; i++) Cdr.SvgDaSelecao(clusters[i], Path.Combine(dest, i + ".svg"), 100, null, escala);
            }
            // Selects the replaced style so that the redraw shows it.
            colecao = col; sub = sb;
            Desenhar();
            Aviso("Estilo " + col + " · " + sb + " substituído.", true);
        }
    }
}
