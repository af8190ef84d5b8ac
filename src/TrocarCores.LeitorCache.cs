/*
 * Holds the reader's per-instance state: two string-keyed lookups (one to Info, one to Cor) and a
 * public list of Cor values.
 */
using System.Collections.Generic;

namespace BriveVo
{
    internal sealed partial class TrocarCores : Ferramenta
    {
        private sealed partial class Leitor
        {
            private readonly Dictionary<string, Info> cache = new Dictionary<string, Info>();
            /// <summary>
            /// The default string comparer is case-sensitive, so keys differing only in letter case
            /// are separate entries.
            /// </summary>
            private readonly Dictionary<string, Cor> porCmyk = new Dictionary<string, Cor>();
            /// <summary>
            /// Readonly fixes only the reference; any caller can still add or remove entries.
            /// </summary>
            public readonly List<Cor> Lista = new List<Cor>();
        }
    }
}
