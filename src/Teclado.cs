using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms.Integration;

namespace BriveVo
{
    /// <summary>
    /// O CorelDRAW não é um processo WPF: sem EnableModelessKeyboardInterop as teclas não chegam às
    /// janelas não modais do add-in (caixas de texto mudas, Tab e Enter perdidos).
    /// </summary>
    internal static class Teclado
    {
        static bool instalado;

        /// <summary>Liga o teclado de toda Window quando ela carrega; uma vez por processo e nunca lança.</summary>
        public static void Instalar()
        {
            if (instalado) return;
            instalado = true;
            try { Registrar(); } catch (Exception e) { Log.Erro("teclado", e); }
        }

        // Separado para que falta de WPF/WindowsFormsIntegration caia no catch de Instalar.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Registrar()
        {
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(Carregou));
        }

        static void Carregou(object s, RoutedEventArgs e)
        {
            try { ElementHost.EnableModelessKeyboardInterop((Window)s); } catch (Exception x) { Log.Erro("teclado janela", x); }
        }
    }
}
