/*
 * Flattens a shape tree into a list, descending into type-7 shapes unless Cdr.TemPC holds.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows;

namespace BriveVo
{
    sealed partial class Otimizar : Ferramenta
    {
        /// <summary>
        /// Any exception is swallowed, dropping the failing shape and its unvisited children.
        /// </summary>
        static void Folhas(dynamic s, List<object> l)
        { try { if (s.Type == 7 && !Cdr.TemPC(s)) { foreach (dynamic k in s.Shapes) Folhas(k, l); } else l.Add(s); } catch { } }
    }
}
