/*
 * Plain data classes that hold only public fields with defaults; the only computed member is
 * Peca.TemCorte, which is true when NCorte is above zero.
 */
using System.Collections.Generic;

namespace BriveVo {
    internal sealed class Folha { public int Obj; public string Papel = "a"; public bool Desenha = true; public bool Tracejado; public bool Sangria; public int[] Fill, Line; public List<double[]> Subs = new List<double[]>(); }
    internal sealed class Objeto { public int I; public double X0, Y0, W, H; public int NCorte, NGuia, NArte; public dynamic Shape; public string Papeis = ""; public List<Folha> Folhas = new List<Folha>(); }
    /// <summary>
    /// Qtd starts at 1 and Incluir at true; the lists start empty rather than null, while the
    /// arrays stay null until they are assigned.
    /// </summary>
    internal sealed class Peca { public List<int> Objs = new List<int>(); public List<Folha> Folhas = new List<Folha>(); public string Nome = ""; public double X0, Y0, W, H, AreaPoly; public int NCorte; public int Qtd = 1; public bool Incluir = true; public double[] Pegada, Tudo, Corte; public double Sangria; public bool TemCorte => NCorte > 0; }
    internal sealed class Colocado { public int Pi; public double X, Y, Rot; }
    internal sealed class Cartela { public double Rw, Rh, Pw, Ph, Ix, Iy, Cx, Cy, Dx, Dy, Cdy; public List<Colocado> Itens = new List<Colocado>(); }
    /// <summary>
    /// DistMin starts at double.MaxValue, so any smaller value compared against it replaces it.
    /// </summary>
    internal sealed class Resultado { public double Util, Segundos; public int Rodadas; public List<Cartela> Cartelas = new List<Cartela>(); public List<int> Fora = new List<int>(); public List<string> Avisos = new List<string>(); public List<int[]> Pertos = new List<int[]>(); public double DistMin = double.MaxValue; }
}
