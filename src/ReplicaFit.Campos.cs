/*
 * Holds ReplicaFit's state: per-instance lists and strings that start empty rather than null, plus
 * static tables shared by every instance.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace BriveVo
{
    internal sealed partial class ReplicaFit : Ferramenta
    {
        private List<int> orig = new List<int>();
        private List<int> dest = new List<int>();
        private List<int> prevIds = new List<int>();
        private List<int> prevBases = new List<int>();
        private List<int> fundoTipo = new List<int>();
        private List<object> fundoCor = new List<object>();
        private string prevPar = "";
        private string infoOrig = "";
        private string infoDest = "";

        /// <summary>
        /// Static, so all ReplicaFit instances share this one value.
        /// </summary>
        private static int convAfim = 0;

        /// <summary>
        /// Parallel to VerLam: both hold five entries, so one index picks a mode string and its
        /// number.
        /// </summary>
        private static readonly string[] VerModo = new string[] { "bloco", "bloco", "bloco+", "forma", "bloco" };
        private static readonly double[] VerLam = new double[] { 10, 3, 10, 1, 30 };
    }
}
