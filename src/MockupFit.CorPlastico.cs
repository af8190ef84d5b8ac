using System.Collections.Generic;
using System.Windows;

namespace BriveVo
{
    internal sealed partial class MockupFit : Ferramenta
    {
        List<int> orig = new List<int>();
        List<int> dest = new List<int>();
        string infoOrig = "";
        string infoDest = "";


        /// <summary>
        /// Abre a escolha de cor a partir de uma cópia da cor atual do plástico,
        /// aplica a cor escolhida ao preenchimento e pinta o botão com ela.
        /// </summary>
        void CorPlastico(int i, object bt)
        {
            // i must index plasticos; an out-of-range value throws before the picker opens.
            dynamic a = plasticos[i];
            dynamic b = Cdr.Escolher(Cdr.Copia(a.Fill.UniformColor));

            // Nenhuma cor escolhida: nada a fazer
            if (b == null) { return; }

            // The fill change sits inside this scope so it is undone as one step; the button is
            // painted afterwards, outside it.
            using (new Cdr.Desfazer("Cor do plástico"))
            {
                a.Fill.ApplyUniformFill(b);
            }

            ((dynamic)bt).Background = Ui.Pincel(Cdr.Hex(b));
        }
    }
}
