/*
 * A second, richer CorelDRAW double for the quick tools Nos.Unir, Nos.Separar, Curvas.Converter
 * and the three PowerClip actions. Rodar loads a selection into FApp.ActiveSelectionRange,
 * installs the app through ComApp and a CorelHost on Painel.Corel, and captures status messages
 * through Painel.Espelho. It restores both afterwards. Each test then inspects the fake state:
 * undo groups recorded by FDoc, joins recorded by FCurva, conversion counts, deletions and
 * PowerClip contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BriveVo.Tests
{
    // CorelDRAW de teste no formato que Curvas, Nos e PowerClip leem por dynamic.
    public class FLista : IEnumerable
    {
        public List<object> L = new List<object>();
        /// <summary>
        /// Recusa makes AddToPowerClip throw NotSupportedException, and Quebrada records that
        /// BreakApart was called.
        /// </summary>
        public bool Recusa, Quebrada;
        public FLista(params object[] o) { L.AddRange(o); }
        public int Count { get { return L.Count; } }
        /// <summary>
        /// The index is one-based: this[1] is L[0], and 0 throws.
        /// </summary>
        public object this[int i] { get { return L[i - 1]; } }
        public IEnumerator GetEnumerator() { return L.GetEnumerator(); }
        public void Add(object o) { L.Add(o); }
        public void AddRange(FLista r) { L.AddRange(r.L); }
        public void BreakApart() { Quebrada = true; }
        /// <summary>
        /// Every member is added to the target's clip, which is created on first use. L itself is
        /// left unchanged.
        /// </summary>
        public void AddToPowerClip(object rec, int n) { if (Recusa) throw new NotSupportedException(); ((FForma)rec).Clipe().Shapes.L.AddRange(L); }
        public FForma Combine()
        {
            // All parts of every shape move into one new curve on the first shape's document, and
            // each part's Curva is repointed. The first member must be an FForma.
            var c = new FCurva(((FForma)L[0]).Curve.Doc);
            foreach (FForma f in L) foreach (var p in f.Curve.Partes) { p.Curva = c; c.Partes.Add(p); }
            return new FForma { Curve = c };
        }
    }

    public class FDoc
    {
        /// <summary>
        /// Unit starts at 1, so FNo positions read in inches. Selecionados keeps only the last
        /// argument passed to AddToSelection.
        /// </summary>
        public int Unit = 1, ReferencePoint = 1; public object Selecionados;
        public List<string> Grupos = new List<string>();
        /// <summary>
        /// Each begin adds "+name" and each end adds "-", so tests can check that an undo group was
        /// opened and closed once.
        /// </summary>
        public void BeginCommandGroup(string n) { Grupos.Add("+" + n); }
        public void EndCommandGroup() { Grupos.Add("-"); }
        public void ClearSelection() { }
        public void AddToSelection(object r) { Selecionados = r; }
    }

    public class FApp
    {
        public FDoc ActiveDocument = new FDoc();
        /// <summary>
        /// Documents holds one entry, so its Count is 1.
        /// </summary>
        public FLista Documents = new FLista(1), ActiveSelectionRange = new FLista();
        public bool RecusaRango; bool otm;
        public List<bool> Otimizacoes = new List<bool>();
        /// <summary>
        /// Every set is logged, repeats included, so the tests can see exactly how the tool toggled
        /// it.
        /// </summary>
        public bool Optimization { get { return otm; } set { otm = value; Otimizacoes.Add(value); } }
        /// <summary>
        /// ActiveWindow returns the app itself, so Refresh works on it.
        /// </summary>
        public FApp ActiveWindow { get { return this; } }
        public void Refresh() { }
        /// <summary>
        /// When RecusaRango is set, each new range throws on AddToPowerClip.
        /// </summary>
        public FLista CreateShapeRange() { return new FLista { Recusa = RecusaRango }; }
    }

    // Nó: a posição sai em polegadas até o documento estar em mm (Unit 3), como no CorelDRAW.
    public class FNo
    {
        public double X, Y; public bool IsEnding = true; public FParte Parte;
        /// <summary>
        /// X and Y are stored in mm. Below Unit 3 they read divided by 25.4, so 25.4 reads as 1.
        /// </summary>
        public double PositionX { get { return Parte.Curva.Doc.Unit == 3 ? X : X / 25.4; } }
        public double PositionY { get { return Parte.Curva.Doc.Unit == 3 ? Y : Y / 25.4; } }
        public void JoinWith(FNo b) { Parte.Curva.Unir(this, b); }
    }

    public class FParte { public bool Closed; public FNo StartNode, EndNode; public FCurva Curva; }

    public class FCurva
    {
        public FDoc Doc; public List<FParte> Partes = new List<FParte>();
        public List<string> Unioes = new List<string>(); public FLista Sel = new FLista();
        public FCurva(FDoc d) { Doc = d; }
        /// <summary>
        /// Each call returns a fresh snapshot, so Unir can change Partes while an earlier list is
        /// being walked.
        /// </summary>
        public FLista SubPaths { get { return new FLista(Partes.ToArray()); } }
        public FLista Selection() { return Sel; }
        /// <summary>
        /// Each call adds an open part with its two end nodes and returns the curve so calls chain.
        /// </summary>
        public FCurva Parte(double x0, double y0, double x1, double y1)
        {
            var p = new FParte { Curva = this };
            p.StartNode = new FNo { X = x0, Y = y0, Parte = p }; p.EndNode = new FNo { X = x1, Y = y1, Parte = p };
            Partes.Add(p); return this;
        }
        // Liga dois extremos: partes diferentes viram uma só; a mesma parte fecha.
        public void Unir(FNo a, FNo b)
        {
            // The join is recorded from the stored mm X values through Ui.N, such as "60-60.9",
            // whatever the unit is.
            Unioes.Add(Ui.N(a.X) + "-" + Ui.N(b.X));
            FParte pa = a.Parte, pb = b.Parte;
            if (pa == pb) { pa.Closed = true; return; }
            // The merged part runs from the far end of a's part to the far end of b's part. Its
            // nodes are repointed to it, and it replaces both parts at the end of the list.
            var m = new FParte { Curva = this, StartNode = pa.StartNode == a ? pa.EndNode : pa.StartNode, EndNode = pb.StartNode == b ? pb.EndNode : pb.StartNode };
            m.StartNode.Parte = m; m.EndNode.Parte = m;
            Partes.Remove(pa); Partes.Remove(pb); Partes.Add(m);
        }
    }

    public class FClip
    {
        public FLista Shapes = new FLista(); public bool Falha;
        /// <summary>
        /// When Falha is set it throws before anything changes. Otherwise it returns the contents
        /// and empties the clip.
        /// </summary>
        public FLista ExtractShapes() { if (Falha) throw new InvalidOperationException(); var r = new FLista(Shapes.L.ToArray()); Shapes.L.Clear(); return r; }
    }

    public class FForma
    {
        /// <summary>
        /// Conversoes counts ConvertToCurves calls. Pedacos is how many pieces BreakApartEx
        /// returns, and 0 makes it throw.
        /// </summary>
        public int Type = 3, Pedacos, Conversoes; public bool Selected, Apagada, Quebrada;
        public double X, Y, SizeWidth = 10, SizeHeight = 10;
        public FCurva Curve = new FCurva(null); public FLista Shapes = new FLista(); public FClip PowerClip;
        public FClip Clipe() { return PowerClip ?? (PowerClip = new FClip()); }
        public void GetBoundingBox(out double x, out double y, out double w, out double h, bool b) { x = X; y = Y; w = SizeWidth; h = SizeHeight; }
        public void ConvertToCurves() { Conversoes++; }
        public void Delete() { Apagada = true; }
        public void AddToPowerClip(object rec, int n) { ((FForma)rec).Clipe().Shapes.Add(this); }
        public FLista BreakApartEx() { if (Pedacos == 0) throw new NotSupportedException(); return new FLista(new object[Pedacos]); }
        public void BreakApart() { Quebrada = true; }
    }

    public class FerramentasRapidasTests
    {
        // Roda a ferramenta com o CorelDRAW de teste e devolve o que ela disse no rodapé (cor e texto).
        static string Rodar(Action f, FApp app, params object[] sel)
        {
            // Painel.Corel is saved so the finally block can restore it. ComApp then restores
            // Cdr.App when the using block ends.
            var antes = Painel.Corel; var rodape = new List<string>();
            app.ActiveSelectionRange.L.AddRange(sel);
            using (new ComApp(app))
                try { Painel.Corel = new CorelHost(app); Painel.Espelho = (t, c) => rodape.Add(c + " " + t); f(); }
                finally { Painel.Espelho = null; Painel.Corel = antes; }
            return string.Join(" | ", rodape);
        }

        [Fact]
        public void Unir_fecha_ou_liga_as_pontas_mais_proximas_em_mm_e_deixa_as_de_longe()
        {
            var app = new FApp(); var d = app.ActiveDocument;
            // The ends of a are 0.6 mm apart, so the curve closes. The end of b at 60 and the
            // start of c at 60.9 are 0.9 mm apart, so they join. The two parts of e are 1.5 mm
            // apart and are left alone.
            var a = new FForma { Curve = new FCurva(d).Parte(0, 0, 0.6, 0) };      // pontas da própria parte a 0,6 mm
            var b = new FForma { Curve = new FCurva(d).Parte(50, 0, 60, 0) };
            var c = new FForma { Curve = new FCurva(d).Parte(60.9, 0, 70, 0) };    // 0,9 mm de b
            var e = new FForma { Curve = new FCurva(d).Parte(111.5, 0, 120, 0).Parte(100, 0, 110, 0) };  // 1,5 mm
            Assert.Equal(Estilos.Verde + " 1 união e 1 curva fechada.", Rodar(Nos.Unir, app, a, b, c, e));
            // The join is recorded on a's curve, so the shapes were first combined into one curve.
            var alvo = a.Curve.Partes[0].Curva;
            Assert.Equal(new[] { "60-60.9" }, alvo.Unioes);
            Assert.Equal(new[] { true, false, false, false }, alvo.Partes.Select(p => p.Closed).ToArray());
            Assert.Equal(new[] { "+BriveVo: unir nós", "-" }, d.Grupos);
            // The document unit must end as it started.
            Assert.Equal(1, d.Unit);
        }

        [Fact]
        public void Unir_duas_pontas_selecionadas_liga_direto_mesmo_longe()
        {
            var app = new FApp();
            var f = new FForma { Curve = new FCurva(app.ActiveDocument).Parte(0, 0, 10, 0).Parte(40, 0, 50, 0) };
            var ps = f.Curve.Partes;
            // Only ending nodes count: the middle node is skipped, and the two ends join although
            // they are 30 mm apart.
            f.Curve.Sel.L.AddRange(new object[] { ps[0].EndNode, new FNo { IsEnding = false }, ps[1].StartNode });
            Assert.Equal(Estilos.Verde + " 2 nós unidos.", Rodar(Nos.Unir, app, f));
            Assert.Equal(new[] { "10-40" }, f.Curve.Unioes);
        }

        [Fact]
        public void Unir_sem_ponta_a_menos_de_1mm_avisa()
        {
            var app = new FApp();
            // The gap is 1.2 mm, which is over the limit, so the result is an orange warning and
            // no join is made.
            var f = new FForma { Curve = new FCurva(app.ActiveDocument).Parte(0, 0, 10, 0).Parte(11.2, 0, 20, 0) };
            Assert.Equal(Estilos.Laranja + " Nenhuma ponta aberta a menos de 1 mm.", Rodar(Nos.Unir, app, f));
            Assert.Empty(f.Curve.Unioes);
        }

        [Fact]
        public void Separar_quebra_nos_selecionados_ou_cada_curva_com_recurso_antigo()
        {
            var app = new FApp();
            var f = new FForma(); f.Curve.Sel.L.AddRange(new object[] { new FNo(), new FNo() });
            Assert.Equal(Estilos.Verde + " 2 nós quebrados.", Rodar(Nos.Separar, app, f));
            Assert.True(f.Curve.Sel.Quebrada);

            // nova breaks into 3 pieces through BreakApartEx. antiga throws there, gets BreakApart
            // instead and counts as 1, so the total is 3+1=4.
            var nova = new FForma { Pedacos = 3 }; var antiga = new FForma();
            Assert.Equal(Estilos.Verde + " 4 partes separadas.", Rodar(Nos.Separar, new FApp(), nova, antiga));
            Assert.True(antiga.Quebrada);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Converter_vira_curva_grupos_e_conteudo_de_powerclip_num_passo(bool jaOtimizado)
        {
            // Optimization is set before the log is cleared, so only the tool's own toggles are
            // recorded.
            var app = new FApp { Optimization = jaOtimizado }; app.Otimizacoes.Clear();
            var texto = new FForma { Type = 6 }; var ret = new FForma { Type = 1 }; var bmp = new FForma { Type = 5 };
            var curva = new FForma { PowerClip = new FClip { Shapes = new FLista(ret, bmp) } };
            var grupo = new FForma { Type = 7, Shapes = new FLista(texto, curva) };
            var elipse = new FForma { Type = 2 }; var guia = new FForma { Type = 9 };
            Assert.Equal(Estilos.Verde + " 3 objetos convertidos em curvas (1 texto).", Rodar(Curvas.Converter, app, grupo, elipse, guia));
            // Text (6), the rectangle (1) inside the PowerClip and the ellipse (2) are converted
            // once each. The group (7), the curve (3), the bitmap (5) and the guide (9) are left
            // alone.
            Assert.Equal(new[] { 1, 1, 1, 0, 0, 0, 0 }, new[] { texto, ret, elipse, grupo, curva, bmp, guia }.Select(s => s.Conversoes));
            Assert.Equal(new[] { "+BriveVo: converter em curvas", "-" }, app.ActiveDocument.Grupos);
            // If Optimization was off, the tool turns it on and then off. If it was already on,
            // the tool leaves it untouched.
            Assert.Equal(jaOtimizado ? new bool[0] : new[] { true, false }, app.Otimizacoes);
            Assert.Equal(jaOtimizado, app.Optimization);
        }

        [Theory]
        [InlineData("sem CorelDRAW", "Abra o CorelDRAW com um documento.", false)]
        [InlineData("sem seleção", "Selecione no CorelDRAW o que vai virar curva.", false)]
        [InlineData("só curvas", "A seleção já está toda em curvas.", true)]
        public void Converter_sem_o_que_converter_avisa(string caso, string msg, bool ok)
        {
            // The "sem CorelDRAW" row swaps in a host without an app after Rodar has installed the
            // fake one.
            Action f = () => { if (caso == "sem CorelDRAW") Painel.Corel = new CorelHost(null); Curvas.Converter(); };
            Assert.Equal((ok ? Estilos.Verde : Estilos.Vermelho) + " " + msg, Rodar(f, new FApp(), caso == "só curvas" ? new object[] { new FForma() } : new object[0]));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PowerClip_Adicionar_poe_o_resto_no_maior_e_o_primeiro_no_empate(bool rangoRecusa)
        {
            var app = new FApp { RecusaRango = rangoRecusa };
            // The areas are 25, 100 and 100. On the tie, peca wins because it comes first in the
            // selection, and the rest go into its clip in selection order. The result must be the
            // same whether or not ranges accept AddToPowerClip.
            var arte = new FForma { SizeWidth = 5, SizeHeight = 5 };
            var peca = new FForma { SizeWidth = 10, SizeHeight = 10 }; var empate = new FForma { SizeWidth = 20, SizeHeight = 5 };
            Assert.Equal(Estilos.Verde + " 2 objetos adicionados ao PowerClip.", Rodar(PowerClip.Adicionar, app, arte, peca, empate));
            Assert.Equal(new object[] { arte, empate }, peca.PowerClip.Shapes.L);
            Assert.True(peca.Selected);
            Assert.Equal(new[] { "+BriveVo: adicionar ao PowerClip", "-" }, app.ActiveDocument.Grupos);
        }

        [Fact]
        public void PowerClip_Limpar_apaga_so_o_que_fica_todo_fora_da_peca()
        {
            // The piece covers 0 to 100. encosta starts exactly at 100 and is kept, while fora at
            // 100.1 lies entirely outside and is deleted. The extra FForma has no clip.
            var dentro = new FForma { X = 5, Y = 5 }; var encosta = new FForma { X = 100, Y = 0 }; var fora = new FForma { X = 100.1, Y = 0 };
            var peca = new FForma { SizeWidth = 100, SizeHeight = 100, PowerClip = new FClip { Shapes = new FLista(dentro, encosta, fora) } };
            Assert.Equal(Estilos.Verde + " 1 objeto escondido apagado do PowerClip.", Rodar(PowerClip.Limpar, new FApp(), peca, new FForma()));
            Assert.Equal(new[] { false, false, true }, new[] { dentro, encosta, fora }.Select(s => s.Apagada));
        }

        [Fact]
        public void PowerClip_Separar_segue_quando_uma_peca_falha_e_seleciona_o_que_saiu()
        {
            var app = new FApp();
            // ruim throws when its shapes are extracted. a gives 2 and b gives 1, and all 3 end up
            // selected as one range.
            var a = new FForma { PowerClip = new FClip { Shapes = new FLista(new FForma(), new FForma()) } };
            var ruim = new FForma { PowerClip = new FClip { Shapes = new FLista(new FForma()), Falha = true } };
            var b = new FForma { PowerClip = new FClip { Shapes = new FLista(new FForma()) } };
            Assert.Equal(Estilos.Verde + " 3 objetos separados do PowerClip.", Rodar(PowerClip.Separar, app, a, ruim, b));
            Assert.Equal(3, ((FLista)app.ActiveDocument.Selecionados).Count);
        }

        [Theory]
        [InlineData("unir")]
        [InlineData("separar")]
        [InlineData("pc_adicionar")]
        [InlineData("pc_limpar")]
        [InlineData("pc_separar")]
        public void Sem_selecao_que_sirva_avisa_antes_de_abrir_o_desfazer(string f)
        {
            var app = new FApp();
            // PowerClip: uma peça só, com o recorte vazio.
            var sel = f.StartsWith("pc_") ? new object[] { new FForma { PowerClip = new FClip() } } : new object[0];
            var acoes = new Dictionary<string, Action> { { "unir", Nos.Unir }, { "separar", Nos.Separar },
                { "pc_adicionar", PowerClip.Adicionar }, { "pc_limpar", PowerClip.Limpar }, { "pc_separar", PowerClip.Separar } };
            // Each tool must raise its warning before BeginCommandGroup, so Grupos stays empty.
            Assert.Throws<AvisoException>(() => Rodar(acoes[f], app, sel));
            Assert.Empty(app.ActiveDocument.Grupos);
        }
    }
}
