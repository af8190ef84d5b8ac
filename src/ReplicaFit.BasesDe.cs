/*
 * Picks base items for a selection: whatever ColetarPC collects wins outright; otherwise closed
 * leaves are kept when their area reaches a fraction of the largest.
 */
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
    // =================== REPLICA / FIT ==========================================================
    internal sealed partial class ReplicaFit : Ferramenta
    {
        static List<dynamic> BasesDe(List<int> ids, bool origem)
        {
            var bases = new List<dynamic>();
            var sel = Achar(ids);
            foreach (var l in sel) ColetarPC(l, bases); // PCs
            // The early return means leaf filtering below never runs once ColetarPC added
            // anything.
            if (bases.Count > 0) return bases;          // há PC: fica SÓ nele

            var folhas = new List<dynamic>(); foreach (var sg in sel) Cdr.Folhas(sg, folhas);
            double A = folhas.Where(c => !SemFundo(c) && Cdr.Fechada(c)).Select(c => Cdr.Area(c)).DefaultIfEmpty(0).Max();
            // With A = 200, origin keeps leaves of area 100 or more, otherwise 24 or more.
            var fator = origem ? 0.50 : 0.12;
            foreach (var c in folhas)
            {
                // When A is 0, nothing is added here and the fallback decides.
                if (A > 0 && !SemFundo(c) && Cdr.Fechada(c) && Cdr.Area(c) >= fator * A)
                    bases.Add(c);
            }
            if (bases.Count == 0)
            {
                // The fallback ignores SemFundo and always uses 12%; it stays empty if no closed
                // leaf has positive area.
                double mA = folhas.Where(c => Cdr.Fechada(c)).Select(c => Cdr.Area(c)).DefaultIfEmpty(0).Max();
                foreach (var c in folhas)
                    if (mA > 0 && Cdr.Fechada(c) && Cdr.Area(c) >= 0.12 * mA) bases.Add(c);
            }
            return bases;
        }
    }
}
