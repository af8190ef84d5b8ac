/*
 * Manages the printable leftover pieces of two kinds, logos and minis, which are told apart only
 * by a "Mini " name prefix. It imports the CorelDRAW selection as logo pieces, computes their
 * scale, switches the active kind and discards the pieces of the active kind. The lists logos and
 * logosObjs, the placements in sobras and the counts in sobrasCont are shared state. Placements
 * and counts refer to pieces by their index in logos, so removing pieces means renumbering them.
 * Each change ends by refreshing the list and, when a result exists, redrawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Windows = System.Windows;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        static object Curva(dynamic lyr, double[] p)
        {
            dynamic o;
            // Creation from the document is tried first; if that throws, the curve is created
            // through the application, which is given the document.
            try { o = Cdr.Doc.CreateCurve(); }
            catch { o = Cdr.App.CreateCurve(Cdr.Doc); }
            dynamic sp = o.CreateSubPath(p[0], p[1]);
            // p holds flat x,y pairs: the first pair opens the subpath, and each later pair
            // appends a straight segment to it.
            for (int i = 2; i < p.Length; i += 2) sp.AppendLineSegment(p[i], p[i + 1]);
            sp.Closed = true;
            return lyr.CreateCurve(o);
        }

        double EscalaLogo(Peca p)
        {
            if (p.Nome != null && p.Nome.StartsWith("Mini "))
                return 1; // mini: tamanho real do artigo
            // The size setting is multiplied by 10. For example, 5 gives 50, and a piece whose
            // larger side is 100 gets a scale of 0.5, so its larger side fits the target.
            double desejado = TamanhoLogo() * 10;
            double maior = Math.Max(p.W, p.H);
            // A zero or negative target or piece size falls back to a scale of 1.
            return desejado > 0 && maior > 0 ? desejado / maior : 1;
        }

        double TamanhoLogo()
        {
            // In Mini mode, or if reading the box throws, the stored logo size is used, with 5 as
            // the default.
            try { if (!ModoMini) return Num("tbLogoTam", 5); } catch { }
            return Ui.Num(Config.Ler("imp_logo_tam", "5"), 5);
        }

        static double[] Escalar(double[] p, double k)
        {
            // A scale of 1 returns the same array, not a copy.
            if (Math.Abs(k - 1) < 1e-9) return p;
            var r = new double[p.Length];
            for (int i = 0; i < p.Length; i++) r[i] = p[i] * k;
            return r;
        }

        bool ModoMini { get { return Marcado("rbTipoMini"); } }

        static bool EhMini(Peca p) { return p.Nome != null && p.Nome.StartsWith("Mini "); }

        /// <summary>Troca o tipo ativo (Logo/Mini) preservando cada um o seu tamanho.</summary>
        void TrocarTipoSobras()
        {
            bool mini = ModoMini;
            string novo = mini ? "mini" : "logo";
            // The early return keeps the box value from being saved under the wrong kind's key.
            if (tipoSobras == novo) return;
            string atual = (string)El("tbLogoTam").Text;
            // The box value is saved under the outgoing kind's key before the incoming kind's
            // value is loaded, so each kind keeps its own size.
            if (tipoSobras != null && !string.IsNullOrWhiteSpace(atual))
                Config.Gravar(tipoSobras == "mini" ? "mini_largura" : "imp_logo_tam", atual);
            tipoSobras = novo;
            Config.Gravar("imp_sobra_tipo", novo);
            El("tbLogoTam").Text = mini ? Config.Ler("mini_largura", "7") : Config.Ler("imp_logo_tam", "5");
            El("pnMiniOpc").Visibility = mini ? Visibility.Visible : Visibility.Collapsed;
            El("txLogDica").Text = DicaSobras(mini);
            ResumoAjSobras();
            ListaLogos();
        }

        /// <summary>Descarta as sobras imprimíveis do tipo ativo (logo ou mini).</summary>
        void LimparSobras()
        {
            bool mini = ModoMini;
            var doTipo = logos.Where(p => EhMini(p) == mini).ToList();
            if (doTipo.Count == 0) return;
            // The object ids of the pieces being removed are collected here and later used to drop
            // their shapes from logosObjs.
            var ids = new HashSet<int>(doTipo.SelectMany(p => p.Objs));

            int[] mapa = new int[logos.Count];
            int novos = 0;
            for (int i = 0; i < logos.Count; i++)
                mapa[i] = EhMini(logos[i]) == mini ? -1 : novos++;

            if (sobras != null)
            {
                var novoMapa = new Dictionary<int, List<Sobras.Colocacao>>();
                foreach (var kv in sobras)
                {
                    // Placements of removed pieces are dropped, and kept placements are retargeted
                    // in place to the new index. Keys whose lists end up empty are left out.
                    var cols = kv.Value.Where(c => c.Logo < mapa.Length && mapa[c.Logo] >= 0).ToList();
                    foreach (var c in cols) c.Logo = mapa[c.Logo];
                    if (cols.Count > 0) novoMapa[kv.Key] = cols;
                }
                sobras = novoMapa.Count > 0 ? novoMapa : null;
                if (sobrasCont != null)
                {
                    var novo = new int[novos];
                    for (int i = 0; i < sobrasCont.Length && i < mapa.Length; i++)
                        if (mapa[i] >= 0) novo[mapa[i]] = sobrasCont[i];
                    sobrasCont = novo;
                }
                // When no placements remain, sobrasDe and the counts are cleared as well.
                if (sobras == null) { sobrasDe = null; sobrasCont = null; }
            }

            // This filtering must come after the mapping, because mapa indexes the old list.
            logos = logos.Where(p => EhMini(p) != mini).ToList();
            logosObjs = logosObjs.Where(o => !ids.Contains(o.I)).ToList();
            ListaLogos();
            if (res != null) Desenhar();
        }

        /// <summary>Resumo das sobras sob a lista; com ajSobras ligado, o texto fica vazio.</summary>
        void ResumoAjSobras()
        {
            try
            {
                if (ajSobras) { El("txAjSobras").Text = ""; return; }
                // The defaults of 7 for mini and 5 for logo match those in TrocarTipoSobras.
                var p = new List<string> { Ui.Br(Num("tbLogoTam", ModoMini ? 7 : 5), "0.#") + " cm" };
                if (ModoMini) p.Add("sangria " + Ui.Br(Num("tbMiniSang", 2), "0.#") + " mm");
                p.Add(Marcado("ckLogoGirar") ? "giro livre" : "0°/90°");
                if (!Marcado("ckLogoRepetir")) p.Add("sem repetir");
                El("txAjSobras").Text = string.Join(" · ", p);
            }
            catch { }
        }

        static string DicaSobras(bool mini)
        {
            return mini
                ? "Selecione as peças no CorelDRAW (sangria, linha de corte e guias) e clique em Usar seleção: cada uma vira um mini liso, com sangria."
                : "Selecione os logos no CorelDRAW (cada grupo é um logo) e clique em Usar seleção.";
        }

        void UsarLogos()
        {
            Cdr.ExigirDoc();
            var lista = Cdr.Selecao();
            if (lista.Count == 0) throw new AvisoException("Selecione os logos no CorelDRAW (cada grupo é um logo).");
            var an = new Analise { Logo = true };
            using (new Cdr.Mm()) an.Rodar(lista);
            // The offset is BaseLogos + (logoSeq mod 90) × 10000; for example, a sequence value of
            // 3 gives BaseLogos + 30000. It shifts both the objects and their leaves' object
            // references.
            int baseId = BaseLogos + (++logoSeq % 90) * 10000;
            foreach (var o in an.Objs) { o.I += baseId; foreach (var f in o.Folhas) f.Obj += baseId; }
            var novos = Encaixe.Montar(an.Objs);
            // Numbering continues after the existing non-mini pieces.
            int n = logos.Count(l => l.Nome != null && !l.Nome.StartsWith("Mini ")) + 1;
            foreach (var p in novos)
            {
                Encaixe.Preparar(p, false);
                string nm = "";
                try { var ob = an.Objs.First(o => o.I == p.Objs[0]); nm = (string)ob.Shape.Name; } catch { }
                // Empty names and CorelDRAW default names are replaced by "Logo n". n advances for
                // every piece, even when a custom name is kept.
                p.Nome = string.IsNullOrWhiteSpace(nm) || nm.StartsWith("Grupo") || nm.StartsWith("Group") || nm.StartsWith("Curva") || nm.StartsWith("Curve")
                    ? "Logo " + n : nm;
                n++;
            }
            logos.AddRange(novos);
            logosObjs.AddRange(an.Objs);
            logAberto = true;
            Abertos();
            ListaLogos();
            if (res != null) Desenhar();
            int q = novos.Count;
            Aviso(q + (q == 1 ? " logo pronto." : " logos prontos.") + (res != null ? " Clique em Preencher sobras." : " Encaixe as peças e depois clique em Preencher sobras."), true);
        }
    }
}
