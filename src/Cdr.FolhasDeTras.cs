/*
 * Flattens a dynamic shape tree into l: a shape whose Type is 7 is replaced by its children, any
 * other shape is appended, and PowerClip contents are walked too when TemPC returns true.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace BriveVo;

internal static partial class Cdr
{
    private static void FolhasDeTras(dynamic s, List<object> l)
        {
            // Any exception is swallowed, so l keeps whatever was appended before the failure.
            try
            {
                if ((int)s.Type == 7)
                {
                    // Counts from Count down to 1, so children are added in reverse index order.
                    for (int a = s.Shapes.Count; a >= 1; a--)
                    {
                        FolhasDeTras(Item(s.Shapes, a), l);
                    }
                }
                else
                {
                    l.Add(s);
                }
                if (TemPC(s))
                {
                    for (int b = s.PowerClip.Shapes.Count; b >= 1; b--)
                    {
                        FolhasDeTras(Item(s.PowerClip.Shapes, b), l);
                    }
                }
            }
            catch { }
        }
}
