/*
 * Parses and writes a small JSON subset with a recursive-descent reader that walks the text
 * through one index passed by ref. Objects come back as Dictionary<string, object>, arrays as
 * object[] and numbers as double, with strings, bools and null as well; malformed text throws
 * FormatException. Escrever turns such trees, and common .NET values, back into compact text. The
 * Pegar helpers read a parsed tree by dotted path and return null or an empty list when a step is
 * missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BriveVo
{
    // JSON mínimo: ler e escrever. Os números voltam como double de propósito, para não cortar
    // valores decimais.
    internal static class Json
    {
        // {..} ; [..] ; "..." ; números; true; false; null
        public static Dictionary<string, object> Ler(string texto)
        {
            // A top-level value that is not an object, such as an array or null, gives an empty
            // dictionary instead.
            return Valor(texto) as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        public static object Valor(string texto)
        {
            if (string.IsNullOrEmpty(texto)) return null;
            int i = 0;
            // Text after the first complete value is not read.
            return Ler(texto, ref i);
        }

        static void Pular(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        /// <summary>
        /// Dispatches on the first non-blank character. Each branch leaves i just past the value it
        /// consumed, which lets the loops in the callers continue from there.
        /// </summary>
        static object Ler(string s, ref int i)
        {
            Pular(s, ref i);
            if (i >= s.Length) throw new FormatException("JSON incompleto");
            char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>();
                i++;
                Pular(s, ref i);
                if (s[i] == '}') { i++; return d; }
                while (true)
                {
                    Pular(s, ref i);
                    string chave = Texto(s, ref i);
                    Pular(s, ref i);
                    if (s[i] != ':') throw new FormatException("esperado :");
                    i++;
                    // A repeated key overwrites the earlier value, so the last one wins.
                    d[chave] = Ler(s, ref i);
                    Pular(s, ref i);
                    // Any character other than a comma ends the member list, and the closing-brace
                    // check below reports anything that is not a brace.
                    if (s[i] != ',') break;
                    i++;
                }
                if (s[i] != '}') throw new FormatException("esperado , ou }");
                i++;
                return d;
            }
            if (c == '[')
            {
                var l = new List<object>();
                i++;
                Pular(s, ref i);
                if (s[i] == ']') { i++; return l.ToArray(); }
                while (true)
                {
                    l.Add(Ler(s, ref i));
                    Pular(s, ref i);
                    if (s[i] != ',') break;
                    i++;
                }
                if (s[i] != ']') throw new FormatException("esperado , ou ]");
                i++;
                return l.ToArray();
            }
            if (c == '"') return Texto(s, ref i);
            // The literals are matched exactly and are case-sensitive.
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
            if (s.Length - i >= 5 && string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
            int ini = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            if (i == ini) throw new FormatException("valor invalido em " + ini);
            return double.Parse(s.Substring(ini, i - ini), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Expects i on the opening quote and leaves it just after the closing quote.
        /// </summary>
        static string Texto(string s, ref int i)
        {
            if (s[i] != '"') throw new FormatException("esperado texto");
            i++;
            var sb = new StringBuilder();
            while (s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\') { sb.Append(c); continue; }
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                    // Any other escape, such as \", \\ or \/, yields the escaped character itself.
                    default: sb.Append(e); break;
                }
            }
            i++;
            return sb.ToString();
        }

        public static string Escrever(object o)
        {
            var sb = new StringBuilder();
            Escrever(o, sb);
            return sb.ToString();
        }

        static void Escrever(object o, StringBuilder sb)
        {
            if (o == null) { sb.Append("null"); return; }
            if (o is string) { Aspas((string)o, sb); return; }
            if (o is bool) { sb.Append((bool)o ? "true" : "false"); return; }
            // All the listed numeric types are written through double in round-trip "R" format
            // with invariant culture, so 3 becomes 3 and 0.1 stays 0.1.
            if (o is double || o is float || o is decimal || o is int || o is long || o is short
                || o is uint || o is ulong)
            {
                sb.Append(Convert.ToDouble(o, CultureInfo.InvariantCulture)
                            .ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            // Dictionaries are tested before IEnumerable because they are enumerable too; strings
            // are handled earlier for the same reason.
            var d = o as IDictionary;
            if (d != null)
            {
                sb.Append('{');
                bool primeiro = true;
                foreach (DictionaryEntry e in d)
                {
                    if (!primeiro) sb.Append(',');
                    primeiro = false;
                    Aspas(e.Key.ToString(), sb);
                    sb.Append(':');
                    Escrever(e.Value, sb);
                }
                sb.Append('}');
                return;
            }
            var l = o as IEnumerable;
            if (l != null)
            {
                sb.Append('[');
                bool primeiro = true;
                foreach (object item in l)
                {
                    if (!primeiro) sb.Append(',');
                    primeiro = false;
                    Escrever(item, sb);
                }
                sb.Append(']');
                return;
            }
            // Any other value is written as its quoted ToString text.
            Aspas(o.ToString(), sb);
        }

        static void Aspas(string t, StringBuilder sb)
        {
            sb.Append('"');
            foreach (char c in t)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            sb.Append('"');
        }

        // Pegadores: mensagens e respostas chegam como árvore de dicionários e listas.

        public static object Pegar(object o, string caminho)
        {
            // "a.b" looks up key a, then key b in the nested dictionary; a missing key or a step
            // that is not a dictionary gives null.
            foreach (string parte in caminho.Split('.'))
            {
                var d = o as IDictionary<string, object>;
                if (d == null || !d.TryGetValue(parte, out o)) return null;
            }
            return o;
        }

        public static string Texto(object o, string caminho)
        {
            object v = Pegar(o, caminho);
            // Values come back as invariant text: 2.5 as "2.5", a whole 3 as "3" and true as
            // "True".
            return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public static IEnumerable Lista(object o, string caminho)
        {
            // A missing or non-enumerable value gives an empty array, so callers can loop without
            // a null check.
            return Pegar(o, caminho) as IEnumerable ?? new object[0];
        }
    }
}
