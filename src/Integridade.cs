/*
 * Computes the lowercase hex SHA-256 of the running assembly's file and caches it in hash for the
 * rest of the process; Licenca sends it to the site. A missing path or any failure yields an empty
 * string, and that result is cached too, so the file is read at most once.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace BriveVo
{
    // Impressão (SHA-256) do arquivo que está rodando. Não compara nada: o site decide.
    internal static class Integridade
    {
        private static string hash;

        public static string Hash
        {
            get
            {
                if (hash != null) return hash;
                try
                {
                    string caminho = Assembly.GetExecutingAssembly().Location;
                    if (string.IsNullOrEmpty(caminho) || !File.Exists(caminho)) return hash = "";
                    using (SHA256 sha = SHA256.Create())
                    using (FileStream f = File.OpenRead(caminho))
                    {
                        byte[] h = sha.ComputeHash(f);
                        var sb = new System.Text.StringBuilder(h.Length * 2);
                        // Two lowercase hex digits per byte give 64 characters.
                        foreach (byte b in h) sb.Append(b.ToString("x2"));
                        return hash = sb.ToString();
                    }
                }
                catch (Exception e)
                {
                    Log.Info("integridade: " + e.Message);
                    return hash = "";
                }
            }
        }
    }
}
