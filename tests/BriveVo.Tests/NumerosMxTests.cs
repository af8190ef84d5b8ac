/*
 * Tests two private NumerosMx helpers through reflection. RecolorirTexto rewrites colours in raw
 * SVG text from a map keyed by normalized hex, and Clusters groups shapes into digit columns. The
 * recolored text is parsed back with Svg.Ler to confirm that the reader sees the new colours and
 * CMYK.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BriveVo.Tests
{
    public class NumerosMxTests
    {
        static T Priv<T>(string m, params object[] a) { return (T)typeof(NumerosMx).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, a); }

        [Fact]
        public void RecolorirTexto_troca_cores_das_formas_e_o_cmyk_junto()
        {
            const string svg = "<svg><style>.x{fill:#aabbcc}</style>\n"
                + "<path d=\"M0 0 L9 0 L9 9Z\" fill=\"#abc\" data-cmyk=\"1,2,3,4\" stroke=\"#123456\" data-cmyk-stroke=\"9,9,9,9\"/>\n"
                + "<rect width=\"1\" height=\"1\" fill=\"#ABCDEF\" stroke=\"#AABBCC\"/>\n"
                + "<linearGradient id=\"g\"><stop offset=\"0\" stop-color=\"#aabbcc\"/></linearGradient>\n"
                + "<line data-cmyk-stroke=\"9,9,9,9\" stroke=\"#123456\" fill=\"none\"/>\n"
                + "<circle r=\"1\" style=\"fill:#AABBCC\"/></svg>";
            var mapa = new Dictionary<string, KeyValuePair<string, string>> {
                { "#AABBCC", new KeyValuePair<string, string>("#FF0000", "0,100,100,0") },
                { "#123456", new KeyValuePair<string, string>("#00FF00", null) } };
            // The expected lines show the rules. #abc matches the #AABBCC key. A mapped colour
            // with CMYK writes data-cmyk or data-cmyk-stroke at the end of the tag, replacing any
            // old value, while a null CMYK removes it. The unmapped #ABCDEF is left alone, and CSS
            // rules, stop-color and style values change too.
            var linhas = Priv<string>("RecolorirTexto", svg, mapa).Split('\n');
            Assert.Equal("<svg><style>.x{fill:#FF0000}</style>", linhas[0]);
            Assert.Equal("<path d=\"M0 0 L9 0 L9 9Z\" fill=\"#FF0000\" stroke=\"#00FF00\" data-cmyk=\"0,100,100,0\"/>", linhas[1]);
            Assert.Equal("<rect width=\"1\" height=\"1\" fill=\"#ABCDEF\" stroke=\"#FF0000\" data-cmyk-stroke=\"0,100,100,0\"/>", linhas[2]);
            Assert.Equal("<linearGradient id=\"g\"><stop offset=\"0\" stop-color=\"#FF0000\"/></linearGradient>", linhas[3]);
            Assert.Equal("<line stroke=\"#00FF00\" fill=\"none\"/>", linhas[4]);
            Assert.Equal("<circle r=\"1\" style=\"fill:#FF0000\"/></svg>", linhas[5]);
            var d = Svg.Ler(string.Join("\n", linhas));
            Assert.Equal(new[] { "#FF0000", "#00FF00", "#ABCDEF" }, d.Cores());
            Assert.Equal("0,100,100,0", d.Formas[0].CmykFill);
            Assert.Null(d.Formas[0].CmykStroke);
        }

        [Fact]
        public void RecolorirTexto_troca_duas_cores_entre_si_no_css_e_nos_atributos()
        {
            // The two keys map onto each other. The expected text shows each original colour is
            // replaced once and not turned back by the other entry, whatever its case or the
            // spacing in the CSS.
            var mapa = new Dictionary<string, KeyValuePair<string, string>> {
                { "#AA0000", new KeyValuePair<string, string>("#0000AA", null) },
                { "#0000AA", new KeyValuePair<string, string>("#AA0000", null) } };
            Assert.Equal("<style>.a{fill:#0000AA}.b{stroke: #AA0000}</style><rect fill=\"#0000AA\"/><circle fill=\"#AA0000\"/>",
                Priv<string>("RecolorirTexto", "<style>.a{fill:#aa0000}.b{stroke: #0000AA}</style><rect fill=\"#AA0000\"/><circle fill=\"#0000AA\"/>", mapa));
        }

        [Fact]
        public void Clusters_separa_digitos_por_coluna_sobreposta()
        {
            FakeShape p1 = new FakeShape().Em(0, 0, 10, 10), p2 = new FakeShape().Em(4, 0, 16, 3), p3 = new FakeShape().Em(14, 0, 8, 3),
                q1 = new FakeShape().Em(30, 0, 10, 10), q2 = new FakeShape().Em(32, 5, 4, 2), r1 = new FakeShape().Em(35, 0, 10, 10);
            // The input is shuffled, yet the clusters come back in the fixed order p, q, r, with
            // each cluster's members in their listed order. An empty list gives no clusters.
            var c = Priv<List<List<object>>>("Clusters", new List<object> { r1, q2, p3, p1, q1, p2 });
            Assert.Equal(new[] { new object[] { p1, p2, p3 }, new object[] { q1, q2 }, new object[] { r1 } }, c.Select(l => l.ToArray()));
            Assert.Empty(Priv<List<List<object>>>("Clusters", new List<object>()));
        }
    }
}
