using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace BriveVo {
/* Troca uma cor (fill ou contorno) por outra.
   Escopo "sel" (seleção) ou "doc" (documento). */
internal sealed partial class TrocarCores : Ferramenta {

    // uma entrada por cor distinta encontrada na origem
    private sealed class Cor {
        public int C,M,Y,K,Qtd;
        public string Hex, Nome;
        public int Modelo;                       // 0=CMYK  1=HEX  2=PANTONE*
        public bool Igual(int c,int m,int y,int k){ return C==c && M==m && Y==y && K==k; }
        public string Rotulo { get { return Modelo==1 ? Hex
            : Modelo==2 ? (string.IsNullOrEmpty(Nome)?"":Nome+" · ")+("C"+C+" M"+M+" Y"+Y+" K"+K)
            : "C"+C+" M"+M+" Y"+Y+" K"+K; } }
        public object Amostra;                   // objeto COM de exemplo (para o preview)
        public List<object> Fills=new List<object>(), Outs=new List<object>();   // objetos a mudar
    }

    private string escopo = "sel";               // "sel" | "doc"
    private List<Cor> cores = new List<Cor>();
    private sealed class Info { public int C,M,Y,K,Mod; public string Nome; public bool CorteGuia,Ok; }

    // movimento: tira a cor `de` de todos os objetos (marcados em `mudou`) e poe em `para`
    private Cor Mover(Cor de, List<KeyValuePair<object,bool>> mudou, dynamic para) {
        if (mudou.Count==0) return null;
        int nc,nm,ny,nk,nmod; string nn;
        // returns null before anything is moved.
        if (!LerCmyk(para, out nc,out nm,out ny,out nk, out nmod, out nn)) return null;   // destino invalido
        Cor alvo=null;
        // no break, so if several entries share this CMYK the last one wins; the model is not
        // compared.
        foreach (var x in cores) if (x.Igual(nc,nm,ny,nk)) { alvo=x; }
        if (alvo==null) {
            alvo=new Cor{C=nc,M=nm,Y=ny,K=nk,Modelo=nmod,Nome=nn,
                Hex=Cdr.Hex(para), Amostra=Cdr.Copia(para)};
            // the new entry goes right after the source, or at the end when the source is not
            // listed.
            int idx=cores.IndexOf(de); cores.Insert(idx>=0?idx+1:cores.Count, alvo);
        }
        var viraram=new HashSet<object>(); var voltaram=new HashSet<object>();
        foreach (var m in mudou) {
            if (m.Value){ viraram.Add(m.Key); alvo.Fills.Add(m.Key); }
            else        { voltaram.Add(m.Key); alvo.Outs.Add(m.Key); }
            // counts move one per pair, so an object changed in both fill and outline counts
            // twice.
            de.Qtd--; alvo.Qtd++;
        }
        // true pairs leave the source fills, false pairs leave its outlines.
        de.Fills.RemoveAll(x=>viraram.Contains(x)); de.Outs.RemoveAll(x=>voltaram.Contains(x));
        return alvo;
    }
}

} // namespace BriveVo
