/*
 * Decides whether the command-bar icon still needs applying and, if so, starts a hidden PowerShell
 * script that applies it once CorelDRAW closes. A marker file in the user's application data holds
 * the icon GUID plus a short hash of the .ico file. The script is passed the marker path and that
 * expected content. On a later call, a marker with matching content skips the launch. Any
 * exception is logged and swallowed, so the caller never sees a failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace BriveVo
{
    /// <summary>
    /// Ícone do botão na barra de comandos do CorelDRAW: aplicado por
    /// injetar_icone.ps1, que espera o CorelDRAW fechar.
    /// </summary>
    static class IconeBarra
    {
        public const string GuidIcone = "fb7b87be-fbf1-55d3-b0ff-ddfa1b4b5ba5";
        public const string GuidBotao = "1c78f5ac-a6fd-4f5c-9436-77db8f053ebf";
        // GUIDs de botões e ícones antigos, pra o script remover.
        private const string BotoesAntigos = "f3a1c2d4-5b6e-4f70-8a91-b2c3d4e5f601";
        /// <summary>
        /// Passed as one comma-separated argument; with no spaces inside, it needs no quoting.
        /// </summary>
        private const string IconesAntigos = "8a9b0c1d-2e3f-4a5b-8c6d-7e8f9a0b1c44,dee9ffd5-481e-4c8f-8127-d6ac5dc52e06,86ecbf87-35b4-4759-970f-e0947e75bffe,42916453-c674-4815-b65e-46a90e9f3506,8635fb7a-df17-4bc0-b081-9caede2cc2d4,298c203d-6076-4944-9d50-0bc13b5dddac";

        /// <summary>Confere se o ícone está aplicado e, se não ou se o ícone mudou, (re)aplica.</summary>
        public static void Conferir()
        {
            try
            {
                string marca = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "BriveVo", "icone_barra.ok");
                string pasta = Ui.PastaAddon;
                string ps1 = Path.Combine(pasta, "injetar_icone.ps1");
                string ico = Path.Combine(pasta, "rastro.ico");
                // If either file is missing, the method logs and returns without touching the
                // marker, so the next call checks again.
                if (!File.Exists(ps1) || !File.Exists(ico))
                {
                    Log.Info("icone da barra: script ou .ico ausente");
                    return;
                }
                // Changing either the GUID or the icon bytes changes this text, so the marker no
                // longer matches and the icon is reapplied.
                string conteudoOk = GuidIcone + " " + Impressao(ico);
                // Trim lets a marker written with a trailing newline still match.
                if (File.Exists(marca) && File.ReadAllText(marca).Trim() == conteudoOk)
                    return; // ja aplicado, e o .ico nao mudou desde entao
                // File paths are quoted because they may contain spaces; GUIDs and lists are not.
                string arg = "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File \"" + ps1 + "\"" +
                             " -Ico \"" + ico + "\" -Guid " + GuidIcone +
                             " -Botao " + GuidBotao +
                             " -Antigos " + BotoesAntigos +
                             " -IconesAntigos " + IconesAntigos +
                             " -EsperarCorel" +
                             " -Marca \"" + marca + "\" -ConteudoMarca \"" + conteudoOk + "\"";
                // The process is not waited on; the method returns right after starting it.
                Process.Start(new ProcessStartInfo("powershell.exe", arg)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                });
                Log.Info("icone da barra: será aplicado quando o CorelDRAW fechar");
            }
            catch (Exception ex)
            {
                Log.Erro("icone da barra", ex);
            }
        }

        private static string Impressao(string arq)
        {
            using (SHA1 sha = SHA1.Create())
            {
                // SHA-1 gives 40 hex digits once the dashes are removed; only the first 12,
                // lowercased, are kept.
                return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(arq)))
                    .Replace("-", "").Substring(0, 12).ToLowerInvariant();
            }
        }
    }
}
