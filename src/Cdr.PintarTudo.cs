using System;
using System.Collections.Generic;

namespace BriveVo
{
    internal static partial class Cdr
    {
        // Pinta todas as folhas do shape com a cor exata: preenchimento (se houver)
        // e contorno (se for do tipo contorno).
        public static void PintarTudo(dynamic s, string hex)
        {
            var c = DeHex(hex);
            // An unparsable colour leaves every shape untouched.
            if (c == null) return;
            var folhas = new List<dynamic>();
            Folhas(s, folhas);
            foreach (dynamic f in folhas)
            {
                // Errors are swallowed per leaf so one shape without a fill or outline never stops
                // the rest; fill type 0 stays unfilled.
                try                                        // tem preenchimento
                {
                    if (f.Fill.Type != 0) f.Fill.ApplyUniformFill(c);
                }
                catch { }
                try                                        // tem contorno
                {
                    if (f.Outline.Type == 1) f.Outline.Color.CopyAssign(c);
                }
                catch { }
            }
        }

        // Algum elemento do shape é bitmap? Grupos são percorridos recursivamente.
        public static bool TemBitmap(dynamic s)
        {
            if (s.Type == 5) return true;                  // bitmap
            // Only type 7 is descended into, and the first bitmap found ends the search.
            if (s.Type == 7)                               // grupo
            { foreach (dynamic f in s.Shapes) if (TemBitmap(f)) return true; }
            return false;
        }
    }
}
