using System;
using System.Reflection;
using System.Windows.Controls;

namespace BriveVo
{
    // Controle da barra lateral criado pelo CorelDRAW: o próprio
    // construtor carrega os estilos e monta a interface da barra.
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "renaming")]
    public class BarraUI : System.Windows.Controls.UserControl
    {
        // Bandeira de diagnóstico: o Corel criou este objeto.
        public static bool Carregada;

        // O Corel entrega o objeto NATIVO; o CorelHost o envolve.
        public BarraUI(object app)
        {
            // Set before anything else, so it stays true even if building the panel fails.
            Carregada = true;
            try
            {
                // Only the first panel wraps the host object. Later instances reuse it.
                if (Painel.Corel == null)
                {
                    Painel.Corel = new CorelHost(app);
                }
                Log.Info("barra lateral carregada (o CorelDRAW criou o controle da barra)");
                object barra;
                try
                {
                    ((dynamic)this).Resources.MergedDictionaries.Add(Ui.Parse(Ui.Recursos));
                }
                catch (Exception e)
                {
                    // Missing styles are logged and the panel is still built.
                    Log.Erro("barra lateral: estilos", e);
                }
                barra = Ui.Parse(BarraLateral.Xaml(false));
                // Events are wired before the content is shown.
                BarraLateral.Ligar(barra);
                ((dynamic)this).Content = barra;
            }
            catch (Exception e)
            {
                // A failure leaves the control empty rather than throwing into the host
                // application.
                Log.Erro("barra lateral", e);
            }
        }
    }
}
