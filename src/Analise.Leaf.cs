using System;
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

namespace BriveVo
{
    internal sealed partial class Analise
    {
        /// <summary>
        /// Per-leaf record; key and name strings start empty rather than null, and Role starts as
        /// "a".
        /// </summary>
        private sealed class Leaf
        {
            public Objeto O;
            public dynamic S;
            public int[] F;
            public int[] L;
            public bool Dash;
            public bool SoLinha;
            public bool Sangria;
            public double X0;
            public double Y0;
            public double X1;
            public double Y1;
            public string FKey = "";
            public string LKey = "";
            public string LNome = "";
            public string Role = "a";
        }

        public List<Objeto> Objs = new List<Objeto>();

        private readonly List<Leaf> folhas = new List<Leaf>();

        /// <summary>
        /// Empty until assigned, like GuiaKey.
        /// </summary>
        public string CutKey = "";

        public string GuiaKey = "";

        /// <summary>
        /// Typed as object, so readers must cast each shape.
        /// </summary>
        public List<object> GuiasShapes = new List<object>();

        // Modo logo: linha simples fica como arte. Modo mini: só o corte mais externo é corte.
        public bool Logo, Mini;

        // Cores da primeira linha de corte e da primeira de guia (cópias).
        public dynamic CorteRef, GuiaRef;

        public Analise()
        {
        }

        // Chave da cor: os valores CMYK e o nome; "" quando não dá para ler.
        internal static string ChaveCor(dynamic cor, out int[] rgb, out string nome)
        {
            rgb = null; nome = "";
            if (cor == null) return "";
            try { nome = (string)Cdr.Nome(cor) ?? ""; } catch { }
            try { dynamic r = Cdr.Copia(cor); r.ConvertToRGB(); rgb = new[] { (int)r.RGBRed, (int)r.RGBGreen, (int)r.RGBBlue }; } catch { }
            try
            {
                dynamic k = Cdr.Copia(cor); k.ConvertToCMYK();
                return "k" + (int)k.CMYKCyan + "," + (int)k.CMYKMagenta + "," + (int)k.CMYKYellow + "," + (int)k.CMYKBlack + "|" + nome;
            }
            catch { return ""; }
        }

        internal static bool NomeEhCorte(string nome)
        {
            if (string.IsNullOrEmpty(nome)) return false;
            return nome.IndexOf("CutContour", StringComparison.OrdinalIgnoreCase) >= 0
                || string.Equals(nome.Trim(), SangriaCorte.NomeCorte, StringComparison.OrdinalIgnoreCase);
        }

        // Magenta do corte (CMYK 0,100,0,0), com folga para a conversão do CorelDRAW.
        internal static bool Magenta(string chave)
        {
            if (string.IsNullOrEmpty(chave) || chave[0] != 'k') return false;
            string[] v = chave.Substring(1).Split('|')[0].Split(',');
            int c, m, y, k;
            return v.Length == 4 && int.TryParse(v[0], out c) && int.TryParse(v[1], out m) && int.TryParse(v[2], out y) && int.TryParse(v[3], out k)
                && c <= 10 && m >= 90 && y <= 10 && k <= 10;
        }

        // Verde da guia: G acima de R e de B por mais de 30.
        static bool Verde(int[] rgb) { return rgb != null && rgb[1] > rgb[0] + 30 && rgb[1] > rgb[2] + 30; }
    }
}
