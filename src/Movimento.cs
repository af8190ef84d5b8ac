/*
 * Chooses the animation mode from Config.Animar and the Windows client-area animation preference:
 * Desligado when the setting is off, else Reduzido when Windows reports animations disabled, else
 * Normal.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BriveVo
{
    internal static class Movimento
    {
        public enum Modo { Normal, Reduzido, Desligado }

        private const uint SPI_GETCLIENTAREAANIMATION = 0x1042;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint acao, uint param,
            ref bool valor, uint ini);

        private static bool falhaRegistrada;

        /// <summary>
        /// Returns the preference on success and null when SystemParametersInfo reports failure.
        /// </summary>
        private static bool? LerSpi()
        {
            bool v = true;
            return SystemParametersInfo(SPI_GETCLIENTAREAANIMATION, 0, ref v, 0)
                ? (bool?)v : null;
        }

        // Ponto unico de leitura da preferencia do Windows.
        internal static Func<bool?> LerWindows = LerSpi;

        /// <summary>
        /// True only when the preference was read and is false. A null result is turned into an
        /// exception so both kinds of failure share one path: it is logged only once per process
        /// through falhaRegistrada and treated as animations allowed.
        /// </summary>
        public static bool WindowsReduz
        {
            get
            {
                bool? spi;
                try
                {
                    spi = LerWindows();
                    if (spi == null) throw new System.InvalidOperationException(
                        "SystemParametersInfo falhou (erro "
                        + Marshal.GetLastWin32Error() + ")");
                }
                catch (Exception e)
                {
                    if (!falhaRegistrada)
                    {
                        falhaRegistrada = true;
                        Log.Info("redução de movimento: não consegui ler a preferência do Windows (" + e.Message + "); seguindo com animações normais");
                    }
                    spi = null;
                }
                return spi == false;
            }
        }

        public static Modo Atual
        {
            get
            {
                if (!Config.Animar) return Modo.Desligado;
                return WindowsReduz ? Modo.Reduzido : Modo.Normal;
            }
        }
    }
}
