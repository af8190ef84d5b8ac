/*
 * Reads a color's CMYK values, caching the result per key, and tallies each sheet's uniform fill
 * and outline colors into a list of distinct CMYK colors. Ler flags cut or guide colors by name or
 * by one fixed CMYK value. Folha skips flagged colors, and Somar groups the rest by CMYK value,
 * counting uses and recording the sheet as a fill or an outline.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class TrocarCores : Ferramenta
    {
        private sealed partial class Leitor
        {
            public Info Ler(dynamic src)
            {
                string chave = Chave(src);
                Info info;
                if (chave != null && cache.TryGetValue(chave, out info)) return info;
                info = new Info();
                int c, m, y, k, mod;
                string nomeTinta;
                if (TrocarCores.LerCmyk(src, out c, out m, out y, out k, out mod, out nomeTinta))
                {
                    info.Ok = true; info.C = c; info.M = m; info.Y = y; info.K = k; info.Mod = mod; info.Nome = nomeTinta;
                    string cn = (Cdr.Nome(src) ?? "").ToLowerInvariant();
                    info.CorteGuia = Analise.NomeEhCorte(cn) || cn.Contains("guide") || cn.Contains("guia") || (c == 73 && m == 0 && y == 47 && k == 30);
                }
                // Failed reads are cached too, so that key keeps returning Ok false without
                // calling LerCmyk again.
                if (chave != null) cache[chave] = info;
                return info;
            }

            // Cor do preenchimento e do contorno da folha; corte e guia ficam de fora.
            public void Folha(dynamic f)
            {
                // Fill and outline each have their own try, so an error reading one still lets the
                // other be read.
                try { if ((int)f.Fill.Type == 1) { dynamic c = f.Fill.UniformColor; Info i = Ler(c); if (i.Ok && !i.CorteGuia) Somar(c, i, f, true); } } catch { }
                try { if ((int)f.Outline.Type == 1) { dynamic c = f.Outline.Color; Info i = Ler(c); if (i.Ok && !i.CorteGuia) Somar(c, i, f, false); } } catch { }
            }

            private void Somar(dynamic src, Info i, dynamic f, bool fill)
            {
                string ck = i.C + "," + i.M + "," + i.Y + "," + i.K;
                Cor d;
                // The first source seen for a CMYK value supplies the model, name, hex and sample.
                // Later sources with that value only add to the count.
                if (!porCmyk.TryGetValue(ck, out d))
                {
                    d = new Cor { C = i.C, M = i.M, Y = i.Y, K = i.K, Modelo = i.Mod, Nome = i.Nome,
                        Hex = Cdr.Hex(src), Amostra = Cdr.Copia(src) };
                    porCmyk[ck] = d;
                    Lista.Add(d);
                }
                d.Qtd++;
                (fill ? d.Fills : d.Outs).Add(f);
            }
        }
    }
}
