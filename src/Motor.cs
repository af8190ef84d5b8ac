/*
 * Wraps the native library rastro_nest. Carregar loads it from the add-on folder, Resolver sends a
 * text request and returns the library's text reply, and the other methods forward to its stop,
 * restart and best-value entry points. On Windows, Carregar should run first so the DllImport
 * calls bind to the module it already loaded under that name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace BriveVo
{
    internal static class Motor
    {
        /// <summary>
        /// Bare module name without extension, matching the file Carregar loads.
        /// </summary>
        private const string Dll = "rastro_nest";
        private static bool carregado;

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr rmx_resolver(byte[] json, double segundos,
            ulong semente, uint workers);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void rmx_liberar(IntPtr p);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void rmx_parar();

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void rmx_reiniciar();

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern float rmx_melhor();

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string arq);

        public static void Carregar()
        {
            // The flag is set before any check, so only the first call does work; later calls
            // return at once, even if the first one threw.
            if (carregado) return;
            carregado = true;
            // Outside Windows NT nothing is loaded here, and the DllImport calls resolve the
            // library by name.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            if (!Environment.Is64BitProcess)
                throw new AvisoException(
                    "A ferramenta Impressão precisa do CorelDRAW 64 bits.");
            string dll = Path.Combine(Ui.PastaAddon, "rastro_nest.dll");
            if (!File.Exists(dll))
                throw new AvisoException(
                    "Motor de encaixe não encontrado (rastro_nest.dll). "
                    + "Reinstale o BriveVo.");
            if (LoadLibrary(dll) == IntPtr.Zero)
                throw new AvisoException(
                    "Não consegui carregar o motor de encaixe (erro "
                    + Marshal.GetLastWin32Error() + ").");
        }

        public static void Parar()
        {
            // Exceptions from the native call, such as a missing library, are swallowed so
            // stopping never throws; Reiniciar lets them propagate.
            try { rmx_parar(); } catch { }
        }

        // Melhor resultado informado pelo motor; 0 se a chamada falhar.
        public static float Melhor()
        {
            try { return rmx_melhor(); } catch { return 0f; }
        }

        public static void Reiniciar()
        {
            rmx_reiniciar();
        }

        public static string Resolver(string json, double segundos,
            ulong semente, int workers)
        {
            // Passed as zero-terminated UTF-8 bytes; a workers value below 1 is raised to 1.
            byte[] b = Encoding.UTF8.GetBytes(json);
            Array.Resize(ref b, b.Length + 1); // zero final para a DLL
            IntPtr p = rmx_resolver(b, segundos, semente,
                (uint)Math.Max(1, workers));
            // A null pointer gives null. Otherwise the reply is a zero-terminated UTF-8 buffer
            // owned by the library: its length is found by scanning for the zero byte, and it is
            // copied into managed memory. The buffer is then released with rmx_liberar, even if
            // decoding throws.
            if (p == IntPtr.Zero) return null;
            try
            {
                int n = 0;
                while (Marshal.ReadByte(p, n) != 0) n++;
                byte[] out8 = new byte[n];
                Marshal.Copy(p, out8, 0, n);
                return Encoding.UTF8.GetString(out8);
            }
            finally { rmx_liberar(p); }
        }
    }
}
