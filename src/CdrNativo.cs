/*
 * Describes a path record and two disposable scopes over the active document, meant for using
 * blocks: one sets the unit and reference point and later restores the saved pair, the other opens
 * a named command group, then closes it and refreshes the active window.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows.Media.Media3D;

namespace BriveVo
{
    internal static partial class Cdr
    {
        internal sealed class Caminho
        {
            public List<double[]> Pts;
            public List<string> Cmd;
            public string Fill, Stroke, CmykF, CmykS;
            public double Traco;
            public double[] G;
            public List<KeyValuePair<double, string>> Paradas;
            public Caminho Recorte;
        }

        /// <summary>Fixa unidade e ponto de referencia do documento ativo e restaura-os no fim.</summary>
        public sealed partial class Mm : IDisposable
        {
            public Mm()
            {
                d = ExigirDoc();
                // Captures the current settings before overwriting them, so Dispose can put them
                // back.
                u = (int)d.Unit; r = (int)d.ReferencePoint;
                d.Unit = 3; d.ReferencePoint = 5;
            }
            public void Dispose()
            {
                // Failures are swallowed so disposal cannot replace an exception thrown inside the
                // using body.
                try { d.Unit = u; d.ReferencePoint = r; } catch { }
            }
        }
        public sealed class Desfazer : IDisposable
        {
            private readonly dynamic d;
            public Desfazer(string nome)
            {
                d = ExigirDoc();
                d.BeginCommandGroup(nome);
            }
            public void Dispose()
            {
                try { d.EndCommandGroup(); } catch { }
                // A separate try lets the refresh still run when closing the group fails.
                try { App.ActiveWindow.Refresh(); } catch { }
            }
        }
    }
}
