/*
 * Appends timestamped lines tagged INFO or ERRO to rastro.log in a logs folder under the user's
 * local application data. A lock serialises writes within the process, and any exception while
 * writing is swallowed, so logging never throws back to callers.
 */
using System;
using System.IO;

namespace BriveVo
{
    /// <summary>Diário de eventos e falhas, gravado em arquivo na pasta de dados local do usuário.</summary>
    internal static class Log
    {
        private static readonly object trava = new object();

        public static string Pasta
        {
            get
            {
                var pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BriveVo", "logs");
                // The folder is created on every read of Pasta, so it exists even if it was
                // deleted between writes.
                Directory.CreateDirectory(pasta);
                return pasta;
            }
        }

        public static void Info(string msg) { Escrever("INFO", msg); }

        public static void Erro(string msg, Exception e)
        {
            // With a null exception the line ends in " | " followed by nothing.
            Escrever("ERRO", msg + " | " + (e == null ? "" : e.GetType().Name + ": " + e.Message));
        }

        private static void Escrever(string nivel, string msg)
        {
            try
            {
                lock (trava)
                {
                    // A line looks like "2000-01-31 14:05:09 [INFO] text", using local time.
                    File.AppendAllText(Path.Combine(Pasta, "rastro.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + nivel + "] " + msg + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
