using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BriveVo
{
    /// <summary>
    /// Ferramenta independente para inspecionar cores – específica
    /// para o "minério" das imagens do RastroSVG: TIFF separado CMYK + Spot.
    ///
    /// Não altera o documento. Só lê o ActiveDocument: para cada cor /
    /// paleta, mostra o nome, os valores do modelo (CMYK / RGB / gray...)
    /// e de qual paleta ela veio – isto é o placar de conferência.
    /// </summary>
    internal sealed partial class ProvaCor : Ferramenta
    {
        /// <summary>Cria um texto na imagem, em Arial, preenchido em preto
        /// (K) com a intensidade k. Best-effort.</summary>
        static void Texto(dynamic lyr, double x, double y, string t, double tam, bool negrito, int k = 100)
        {
            // Best-effort: any failure, including creating the text itself, is only logged and
            // never reaches the caller.
            try
            {
                // lyr is dynamic, so members are resolved at runtime; a missing member throws here
                // and lands in the catch below.
                dynamic t0 = lyr.CreateArtisticText(x, y, t);
                // Each style property gets its own try, so one that fails still leaves the text in
                // place and the remaining properties are still applied.
                try { t0.Text.Story.Font = "Arial"; } catch { }
                // The size is passed as float, not double.
                try { t0.Text.Story.Size = (float)tam; } catch { }
                try { t0.Text.Story.Bold = negrito; } catch { }
                // cor = preto (K); k varia a intensidade (100 = cheia)
                try { t0.Fill.UniformColor.CMYKAssign(0, 0, 0, k); } catch { }
            }
            catch (Exception ex) { Log.Info("prova de cor, texto: " + ex.Message); }
        }


        // ordem "de controle de qualidade": o que interessa pro CERTO
        // primeiro — CMYK, RGB, depois os outros.
        static readonly string[] OrdemTipos = new string[]
        {
            "CMYK",
            "RGB",
            "Cores especiais (Spot / Pantone)",
            "Tons de cinza",
            "HSB / HLS",
            "Lab",
            "Outras",
        };

        List<Pal> paletas = new List<Pal>();

        sealed class Pal
        {
            public string Nome;
            public object Obj;       // o objeto da paleta
            public int Total;        // total que a paleta declara
        }

        sealed class Amostra
        {
            public object Cor;          // a cor exemplo (sua cor real)
            public string Nome;         // o nome da cor
            public string Codigo;       // os valores da paleta: C M Y K / R G B / ...
            public string Paleta;       // qual paleta trouxe ela (pra deixar claro)
        }
    }
}
