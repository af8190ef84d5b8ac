/*
 * Reads properties, indexed items, the active document and its selection late-bound, through
 * reflection or dynamic calls on the App member, turning most failures into false, null or an
 * empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BriveVo {
    static partial class Cdr {
        public static object Prop(object o, string nome, params object[] args) {
            return o.GetType().InvokeMember(nome, BindingFlags.GetProperty, null, o, args);
        }
        public static object Item(object col, int i) {
            // The index is passed as the argument of the indexed Item property, so whether it
            // counts from 0 or 1 depends on the collection.
            return col.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, col, new object[] { i });
        }
        // Executa ignorando falhas - nunca derruba o plug-in

        public static bool Tentar(Action a) { try { a(); return true; } catch { return false; } }
        /// <summary>
        /// Any failure reading ActiveDocument yields null rather than an exception.
        /// </summary>
        public static dynamic Doc { get { try { return App.ActiveDocument; } catch { return null; } } }
        public static bool TemDoc
        {
            get
            {
                try
                {
                    // The count is checked first, so ActiveDocument is only read when at least one
                    // document exists.
                    dynamic a = App; return a.Documents.Count > 0 && a.ActiveDocument != null;
                } catch { return false; }
            }
        }
        /// <summary>
        /// Turns a null Doc into an AvisoException carrying a user-facing message.
        /// </summary>
        public static dynamic ExigirDoc() { dynamic d = Doc; if (d == null) throw new AvisoException("Abra um documento no CorelDRAW primeiro."); return d; }
        public static List<dynamic> Selecao() {
            // Without a document this returns an empty list, never null.
            var lis = new List<dynamic>(); if (!TemDoc) return lis;
            dynamic sel = App.ActiveSelectionRange; foreach (var s in sel) lis.Add(s);
            return lis;
        }
        /// <summary>
        /// Returns false both when PowerClip is null and when reading it throws.
        /// </summary>
        public static bool TemPC(object s) { try { dynamic o = s; return o.PowerClip != null; } catch { return false; } }
    }
}
