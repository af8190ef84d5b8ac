/*
 * Gathers shapes in the chosen scope and turns their colors into the color list. Listar sends
 * document scope to ListarProjeto when a document is open; otherwise it passes each shape from
 * Escopo to a Leitor and hands its list to Concluir. LerCmyk sorts a color by type and reads CMYK
 * values from the object returned by Cdr.Copia.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
    internal sealed partial class TrocarCores : Ferramenta
    {
        private const int TipoCmyk = 2;
        private const int TipoCmykPersonalizado = 5;

        private List<dynamic> Escopo()
        {
            var lista = new List<dynamic>();
            // With no document, or an escopo other than "sel" or "doc", the list comes back empty.
            if (!Cdr.TemDoc) return lista;
            if (escopo == "sel")
            {
                foreach (dynamic sh in Cdr.Selecao())
                    Cdr.Folhas(sh, lista);
            }
            else if (escopo == "doc")
            {
                // Pages whose name starts with "Prova de cor" are skipped.
                foreach (var p in Cdr.Doc.Pages)
                    if (!p.Name.StartsWith("Prova de cor"))
                        foreach (var sh in p.Shapes)
                            Cdr.Folhas(sh, lista);
            }
            return lista;
        }

        private static bool LerCmyk(dynamic src, out int c, out int m, out int y, out int k, out int modelo, out string nome)
        {
            c = m = y = k = 0;
            modelo = 0;
            nome = "";
            // Any exception returns false, keeping outputs already assigned.
            try
            {
                dynamic tipo = src.Type;
                // Type 2 gives modelo 0, type 5 gives 1, anything else gives 2 plus a name.
                if (tipo is int && (int)tipo == TipoCmyk) modelo = 0;
                else if (tipo is int && (int)tipo == TipoCmykPersonalizado) modelo = 1;
                else
                {
                    modelo = 2;
                    nome = (string)Cdr.Nome(src);
                }
                dynamic d = Cdr.Copia(src);
                d.ConvertToCMYK();
                c = (int)d.CMYKCyan;
                m = (int)d.CMYKMagenta;
                y = (int)d.CMYKYellow;
                k = (int)d.CMYKBlack;
                return true;
            }
            catch { return false; }
        }

        private void Listar()
        {
            if (escopo == "doc" && Cdr.TemDoc)
            {
                ListarProjeto();
                return;
            }
            // The counter moves and reading stops before the list is rebuilt.
            geracao++;
            PararLeitura();
            lendo = false;
            var leitor = new Leitor();
            foreach (var s in Escopo())
                leitor.Folha(s);
            cores = leitor.Lista;
            Concluir();
        }
    }
}
