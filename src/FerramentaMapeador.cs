using System;
using System.Windows;
using VAIcad = Autodesk.AutoCAD.Interop;

namespace BriveVo {
  /// <summary>Uma ferramenta de mapeador (C#). O .m importa-a como classe e recebe as mesmas chamadas dos outros renderizadores.</summary>
  public abstract class Ferramenta {

    public VAIcad.AcadApplication App { get; set; }
    public Mapeador M { get; set; }

    /// <summary>Hospedeiro da janela do motor (WPF e WinForms juntas) durante uma ferramenta modal; nulo fora dela.</summary>
    protected static MesaHost MesaAtiva;

    public abstract void Abrir();

    public void ChAdicionou(string camadaNova) {
      // Notices are dropped while no interface is open.
      Gui g = Gui.Atual;
      // Null or empty layer names are not forwarded.
      if (g != null && camadaNova != null && camadaNova.Length > 0)
        g.ChAdicionou(camadaNova);
    }

    public void ChSaiu() {
      Gui g = Gui.Atual;
      if (g != null)
        g.ChSaiu();
    }

    public void GpSaiu(string nome) {
      Gui g = Gui.Atual;
      if (g != null)
        g.GpSaiu(nome);
    }

    /// <summary>Aviso nos dois sentidos: (camada) ou (camada, pai).</summary>
    public void GlAdicionou(string camNova, params string[] resto) {
      Gui g = Gui.Atual;
      if (g != null && camNova != null && camNova.Length > 0) {
        // Only the first extra argument is passed on as the parent; any further ones are ignored.
        if (resto.Length > 0) g.GlAdicionou(camNova, resto[0]);
        else g.GlAdicionou(camNova);
      }
    }

    public void GlSaiu(string nome) {
      Gui g = Gui.Atual;
      if (g != null)
        g.GlSaiu(nome);
    }

    public void MpSaiu(string nome) {
      Gui g = Gui.Atual;
      if (g != null)
        g.MpSaiu(nome);
    }

    /// <summary>Hospeda uma janela ferramental WPF (nativa do motor) e devolve o resultado: true=OK, false=cancelar, nulo=fechou.</summary>
    protected static bool? MostrarJanela(Window w) {
      // Only the outermost call creates and disposes the host; nested dialogs reuse the active
      // one, so it lives until the outer dialog closes.
      bool ocioso = MesaAtiva == null;
      if (ocioso) MesaAtiva = new MesaHost();
      // Any failure is logged and reported as null, the same as a closed window.
      try { return MesaAtiva.ShowDialog(w); }
      catch (Exception e) { Log.Info("MostrarJanela: " + e.Message); return null; }
      finally { if (ocioso) { MesaAtiva.Dispose(); MesaAtiva = null; } }
    }

    // ---- teclas D1-D9 -> 1-9 (AutoCAD fantasma pode emitir o caractere apenas) ----
    [ThreadStatic] private static int[] marcas;
    public int Tecla(object[] key) {
      try {
        int vk = (int)key[0];
        // Only bit 0 of the second element counts as shift.
        int shift = (int)key[1] & 1;
        if (vk >= 0x30 && vk <= 0x39) {
          int n = 7;
          // Created once per thread; every digit key clears all seven slots first, so marks never
          // carry over from an earlier key.
          if (marcas == null)
            marcas = new int[n];
          int k = 0;
          int ai;
          for (; k < n; k = ai + 1) {
            marcas[k] = 0;
            ai = k;
          }
          switch (vk) {
            case 49:
              marcas[1] = 2;
              break;
            case 50:
              if (shift == 1) marcas[1] = 1;
              else marcas[2] = 5;
              break;
            case 51:
              marcas[3] = 7;
              break;
            case 52:
              marcas[4] = 1;
              break;
            case 53:
              marcas[5] = 1;
              break;
            case 54:
              marcas[6] = 1;
              break;
            case 55:
              marcas[1] = 1;
              marcas[3] = 1;
              break;
            case 56:
              marcas[0] = 1;
              break;
            case 57:
              marcas[2] = 1;
              break;
            default:
              break;
          }
          return C.geE(marcas);
        }
        // Keys outside 0x30-0x39 are returned unchanged.
        return vk;
      } catch (Exception ex) {
        // A short or non-integer key array lands here and yields 0.
        Log.Info("tecla: " + ex.Message);
        return 0;
      }
    }

    public int ScrollCur(object[] parm) { return 0; }

    public void CurVerRel(int durante) {
    }
  }
}
