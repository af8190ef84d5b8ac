using System;
using System.Windows;
using System.Windows.Interop;

namespace Hospedeiro
{
    /// <summary>
    /// Faz a parte do CorelDRAW e nada mais: cria o Application (o substituto de
    /// stubs/CorelDRAW) e põe o painel numa janela, como o docker do AppUI.xslt faz.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var corel = new CorelDRAW.Stub.Application();
            var janela = new Window { Title = "BriveVo", Width = 420, Height = 760 };
            // A janela faz o papel da janela principal do CorelDRAW (dono dos diálogos do add-in).
            corel.AppWindow.Handle = new WindowInteropHelper(janela).EnsureHandle().ToInt32();
            janela.Content = new BriveVo.DockerUI(corel);
            new Application().Run(janela);
        }
    }
}
