/*
 * Applies art from the source pieces to the matching closed templates of a mockup. Outline
 * contours are built for the art pieces (orig) and for the mockup templates, which come from the
 * "design" set or else from the shapes found in dest. MockupGeo.CasarTudo pairs the two lists.
 * Colocar then places each pair inside a single undo step, and the counts of placed and failed
 * pairs are reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo {
partial class MockupFit {
  void Aplicar() {
    Cdr.ExigirDoc();
    if (orig.Count == 0 || dest.Count == 0)
      throw new AvisoException("Defina os moldes com a arte e o mockup (Usar seleção).");

    var remotos = PecasReais(orig);
    List<dynamic> locais;
    var rem = new List<MockupGeo.Contorno>();
    var loc = new List<MockupGeo.Contorno>();

    using (new Cdr.Mm()) {
      locais = MoldesMockup("design");
      // With no "design" templates, the templates are collected from the shapes found in dest
      // instead.
      if (locais.Count == 0) {                       // arte desenhada sobre os moldes
        locais = new List<object>();
        foreach (var s in ReplicaFit.Achar(dest)) {
          dynamic d = s;
          ColetarMoldesSelecao(d, locais);
        }
      }
      var origIds = new HashSet<int>(orig);
      // Drops any template whose StaticID is also a source piece, so the art never lands on its
      // own original.
      locais = locais.Where(s => {
                       dynamic d = s;
                       return !origIds.Contains((int)d.StaticID);
                     }).ToList();                 // nunca o original

      foreach (var peca in remotos) {
        dynamic p = peca;
        dynamic c = ContornoDe(p);
        if (c != null) {
          // Tag keeps the shape each contour came from.
          c.Tag = p;
          rem.Add(c);
        }
      }
      foreach (var m in locais) {
        dynamic md = m;
        dynamic cm = ContornoDe(md);
        if (cm != null) {
          cm.Tag = md;
          cm.PC = Cdr.TemPC(md);
          loc.Add(cm);
        }
      }
    }

    if (rem.Count == 0) throw new AvisoException("Não achei as peças com arte (PowerClip ou forma preenchida).");
    if (loc.Count == 0) throw new AvisoException("Não achei moldes fechados no mockup.");

    Painel.Status("Reconhecendo as peças…", Estilos.Laranja, true);
    var pares = MockupGeo.CasarTudo(rem, loc);
    if (pares.Count == 0)
      throw new AvisoException("Nenhum molde do mockup combinou com as peças.");

    int ok = 0, falhou = 0;
    using (new Cdr.Desfazer("Mockup Fit")) {
      using (new Cdr.Mm()) {
        foreach (var p in pares) {
          try {
            // Each pair's Ri and Mi index into rem and loc. A pair that returns false or throws is
            // counted as failed, and the loop carries on with the remaining pairs.
            if (Colocar(rem[p.Ri], loc[p.Mi], p)) ok++; else falhou++;
          } catch (Exception e) {
            falhou++;
            Log.Erro("mockup colocar", e);
          }
        }
      }
    }
    // Clearing the selection is best effort; any error here is swallowed.
    try { Cdr.Doc.ClearSelection(); } catch { }
    Aviso("Arte aplicada em " + ok + " molde(s) do mockup"
        + (falhou > 0 ? " (" + falhou + " falharam)" : "") + ". Ctrl+Z desfaz.",
      ok > 0);
  }

}
}
