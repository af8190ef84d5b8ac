/*
 * Holds the fields of this part of NumerosMx, a Ferramenta subclass: a five-column grid setting,
 * string fields, two string-keyed dictionaries and a list of strings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class NumerosMx : Ferramenta
    {
        readonly Grade grade = new Grade { Tam = 112, Colunas = 5, MesmaAltura = true, Quadrado = true };
        string estilo = "";

        string sub = "";
        readonly Dictionary<string, KeyValuePair<string, string>> troca = new Dictionary<string, KeyValuePair<string, string>>();
        readonly Dictionary<string, string> atualOrig = new Dictionary<string, string>();
        /// <summary>
        /// Not readonly, unlike the dictionaries, so the whole list can be replaced rather than
        /// only edited.
        /// </summary>
        List<string> coresEstilo = new List<string>();

        /// <summary>
        /// Does nothing itself, so each field above is set by its own initializer and none is null
        /// after construction.
        /// </summary>
        public NumerosMx()
        {
        }
    }
}
