using System;
using System.IO.Compression;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using P = System.Windows.Controls.Primitives;
using WF = System.Windows.Forms;

namespace BriveVo {
  // REPLICADOR: passa a arte de um molde cheio (origem) para um molde vazio (destino), com escala
  // em % e deslocamento X/Y. Cada passagem deixa uma prévia; Refazer na mesma seleção mostra a
  // próxima versão.
  // Seleção: origem = peça(s) com a arte; destino = molde vazio.
  internal sealed partial class ReplicaFit : Ferramenta {
    void Limpar() {
      if(!temPrevia) return;
      // Only shapes whose StaticID was recorded as preview copies are deleted; the rest of the
      // power clip content stays.
      var copias=new HashSet<int>(prevIds);
      // prevBases, fundoTipo and fundoCor are parallel lists read with the same index i, so they
      // must keep the same length.
      for(int i=0;i<prevBases.Count;i++) {
        try {
          dynamic b=Cdr.AcharShape(prevBases[i]); if(b==null) continue;
          // remove as cópias de dentro do power clip também.
          if(Cdr.TemPC(b)) {
            // Copies are collected first and deleted afterwards, so PowerClip.Shapes is not
            // changed while it is being walked.
            List<object> ppc=new List<object>();
            foreach(dynamic pc in b.PowerClip.Shapes) {
              if(copias.Contains((int)pc.StaticID)) ppc.Add(pc);
            }
            foreach(dynamic pc in ppc) { try { pc.Delete(); } catch {} }
          }
          // o fundo do destino volta ao que era: sem preenchimento (0) ou a cor que tinha (1).
          if(fundoTipo[i]==0) b.Fill.ApplyNoFill();
          else if(fundoTipo[i]==1 && fundoCor[i]!=null)
            b.Fill.ApplyUniformFill(fundoCor[i]);
        } catch {}
      }
      prevIds.Clear(); prevBases.Clear(); fundoTipo.Clear(); fundoCor.Clear(); temPrevia=false;
    }

    void Replicar() {
      Cdr.ExigirDoc();
      if(orig.Count==0) throw new AvisoException("Defina a origem: selecione a peça com a arte e clique em Usar seleção.");
      if(dest.Count==0) throw new AvisoException("Defina o destino: selecione o molde vazio e clique em Usar seleção.");
      string mc="auto";
      // Zero or negative scale falls back to 100%.
      double esc=Num("tbEsc",100); if(esc<=0) esc=100;
      double dx=Num("tbDx",0), dy=Num("tbDy",0);
      bool bFundo=Marcado("ckFundo"), bRuido=Marcado("ckSoltos"), bEspelho=Marcado("ckEspelhar");
      string par=string.Join(",",orig)+"|"+string.Join(",",dest);
      if(temPrevia && prevPar!=par) Confirmar();   // outra seleção: a anterior fica gravada
      variacao=(temPrevia && prevPar==par)?variacao+1:0;   // Refazer mostra a próxima versão
      variacoes=0;
      string info;
      using(new Cdr.Desfazer("Replica fit")) using(new Cdr.Mm()) {
        Limpar();   // a prévia anterior sai antes
        info=Fazer(mc,esc,dx,dy,bFundo,bRuido,bEspelho);
      }
      prevPar=par;
      try { Cdr.Doc.ClearSelection(); } catch {}
      Botoes();
      // The index wraps: variacao 4 with 3 versions shows version 2 of 3.
      if(variacoes>1) info+=" Versão "+((variacao%variacoes)+1)+" de "+variacoes+(((variacao%variacoes)==0)?" (a mais parecida)":"")+": Refazer mostra outra.";
      Aviso(info,true);
    }
  }
}
