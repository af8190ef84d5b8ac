/*
 * Static helpers for ReplicaFit that walk shape trees through dynamic calls: one finds type 5 or 6
 * shapes at any depth, one gathers the shapes whose StaticID is not in a base set, and one sorts
 * the gathered shapes by horizontal center. Type 7 shapes are treated as containers and walked
 * through their Shapes collection.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using MessageBox = System.Windows.MessageBox;
using MouseButton = System.Windows.Input.MouseButton;
using TextBox = System.Windows.Controls.TextBox;
namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        private static bool TemTexto(dynamic s)
        {
            if ((int)s.Type == 5 || (int)s.Type == 6) return true;
            if ((int)s.Type == 7)
                foreach (dynamic c in s.Shapes) if (TemTexto(c)) return true;
            return false;
        }
        private static void ColetarSoltos(dynamic s, HashSet<int> bases, List<object> col)
        {
            if (bases.Contains((int)s.StaticID)) return;
            int t = (int)s.Type;
            // A container that holds a base is split, so each child is judged on its own;
            // otherwise the container is kept whole only when TemPreench accepts it.
            if (t == 7) { if (ContemBase(s, bases)) { foreach (dynamic c in s.Shapes) ColetarSoltos(c, bases, col); return; } if (TemPreench(s)) col.Add(s); return; }
            if (t == 6 || t == 5 || !SemFundo(s)) col.Add(s);
        }
        private static List<dynamic> Ordem(List<dynamic> col, bool inverter)
        {
            // The sort key is left plus half the width, so l=10 and w=20 give a key of 20.
            var a = col.Select(s => { double l, t, w, h; Cdr.Caixa(s, out l, out t, out w, out h); dynamic d = s; return new { s = d, c = l + w / 2 }; }).ToList();
            return (inverter ? a.OrderByDescending(x => x.c) : a.OrderBy(x => x.c)).Select(x => x.s).ToList();
        }
    }
}
