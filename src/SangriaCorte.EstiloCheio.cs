/*
 * Finds and caches the first dash-free outline style, and flattens nested shapes into a list of
 * their leaves.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MediaColor = System.Windows.Media.Color;

namespace BriveVo
{
    sealed partial class SangriaCorte : Ferramenta
    {
        static object EstiloCheio()
        {
            // A null cache means no match was found yet, so the search runs again on the next
            // call.
            if (estCheio != null)
            {
                return estCheio;
            }
            try
            {
                dynamic sob = Cdr.App.OutlineStyles;
                int todos = sob.Count;
                // The collection is indexed from 1 through Count inclusive.
                for (int idx = 1; idx <= todos; idx++)
                {
                    // An item that fails to read is skipped and the search continues.
                    try
                    {
                        dynamic cnx = sob[idx];
                        if ((int)cnx.DashCount == 0)
                        {
                            estCheio = cnx;
                            break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return estCheio;
        }

        static void Folhas(dynamic s, List<object> l)
        {
            try
            {
                // Shapes whose Type is 7 are replaced by their descendants, recursively; if
                // reading Type throws, the shape itself is added.
                if (s.Type == 7)
                {
                    foreach (dynamic m in (System.Collections.IEnumerable)s.Shapes)
                    {
                        Folhas(m, l);
                    }
                    return;
                }
            }
            catch
            {
            }
            l.Add(s);
        }
    }
}
