/*
 * Resolves the add-in's working folders under AppData, the temp path and the user's documents
 * folder, creating most of them on each access, and keeps simple settings as one text file per
 * key. Config reads a key from the AppData data folder first, then from a file beside the add-in
 * assembly, and otherwise returns the caller's default; writes go only to the data folder. Errors
 * while creating folders, reading or writing are swallowed.
 */
using System;
using System.IO;

namespace BriveVo
{
    /// <summary>Exceção para avisos ao usuário.</summary>
    internal sealed class AvisoException : Exception
    {
        public AvisoException(string m) : base(m) { }
    }

    /// <summary>Pastas de trabalho.</summary>
    internal static class Pastas
    {
        public static string Dados
        {
            get { return Criar(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BriveVo")); }
        }
        public static string Temp { get { return Criar(Path.Combine(Path.GetTempPath(), "BriveVo")); } }
        public static string Usuario { get { return Criar(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Brivevo")); } }
        /// <summary>
        /// Each access re-runs Criar on Usuario and then on the subfolder, so the whole chain
        /// exists before the path is returned.
        /// </summary>
        public static string Logos { get { return Criar(Path.Combine(Usuario, "Logos")); } }
        public static string Numeros { get { return Criar(Path.Combine(Usuario, "Numeros")); } }
        public static string Biblioteca { get { return Criar(Path.Combine(Usuario, "Biblioteca")); } }
        public static string Moldes { get { return Criar(Path.Combine(Biblioteca, "Moldes")); } }
        public static string Encaixes { get { return Criar(Path.Combine(Usuario, "Encaixes")); } }
        /// <summary>Pasta do próprio add-in.</summary>
        public static string Plugin { get { return Path.GetDirectoryName(typeof(Pastas).Assembly.Location); } }
        /// <summary>
        /// The path is returned even when creation fails, so callers can get a folder that does not
        /// exist.
        /// </summary>
        public static string Criar(string p) { try { Directory.CreateDirectory(p); } catch { } return p; }
    }

    /// <summary>Configurações simples em arquivos texto, em AppData.</summary>
    internal static class Config
    {
        private static string Arq(string k) { return Path.Combine(Pastas.Dados, k + ".txt"); }
        public static string Ler(string k, string padrao = "")
        {
            // Trim drops surrounding whitespace and newlines, so a file holding "0" plus a line
            // break still reads as "0".
            try { if (File.Exists(Arq(k))) return File.ReadAllText(Arq(k)).Trim(); } catch { }
            // alternativa: arquivo na pasta do add-in
            try { string p = Path.Combine(Pastas.Plugin, k + ".txt"); if (File.Exists(p)) return File.ReadAllText(p).Trim(); } catch { }
            return padrao;
        }
        /// <summary>
        /// A null value is written as an empty file, and Ler then returns "" instead of the
        /// default.
        /// </summary>
        public static void Gravar(string k, string v) { try { File.WriteAllText(Arq(k), v ?? ""); } catch { } }
        /// <summary>
        /// Any content other than "0", or no file at all, counts as enabled.
        /// </summary>
        public static bool Animar { get { return Ler("animacoes", "1") != "0"; } }
    }
}
