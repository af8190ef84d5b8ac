/*
 * Inspects dynamic shape objects, recursing through type-7 shapes and handing the rest to
 * NovaFolha.
 */
using System; using System.Collections.Generic; using System.Windows.Media; using WP=System.Windows.Point;
namespace BriveVo {
internal sealed partial class Analise {
  /// <summary>
  /// A failure reading Type or Curve.Closed returns false.
  /// </summary>
  internal static bool Aberta(dynamic s){try{return (int)s.Type==3 && !(bool)s.Curve.Closed;}catch{return false;}}
  /// <summary>
  /// Any exception silently skips the shape and its children.
  /// </summary>
  private void Coletar(Objeto o, dynamic s){ try{ if((int)s.Type==7 && !Cdr.TemPC(s)){ foreach(dynamic c in s.Shapes) Coletar(o,c); return;} NovaFolha(o,s);}catch{} }
  internal static List<double[]> Contorno(dynamic s){return Contorno(s,false);}
}
}
