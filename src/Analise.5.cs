using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

namespace BriveVo
{
    internal sealed partial class Analise
    {
        /// <summary>
        /// Per-leaf record; key and name strings start empty rather than null, and Role starts as
        /// "a".
        /// </summary>
        private sealed class Leaf
        {
            public Objeto O;
            public object S;
            public int[] F;
            public int[] L;
            public bool Dash;
            public bool SoLinha;
            public bool Sangria;
            public double X0;
            public double Y0;
            public double X1;
            public double Y1;
            public string FKey = "";
            public string LKey = "";
            public string LNome = "";
            public string Role = "a";
        }

        public List<Objeto> Objs = new List<Objeto>();

        private readonly List<Leaf> folhas = new List<Leaf>();

        /// <summary>
        /// Empty until assigned, like GuiaKey.
        /// </summary>
        public string CutKey = "";

        public string GuiaKey = "";

        /// <summary>
        /// Typed as object, so readers must cast each shape.
        /// </summary>
        public List<object> GuiasShapes = new List<object>();

        public Analise()
        {
        }
    }
}
