/*
 * Reads SVG text with regular expressions and turns it into a Desenho: a list of Forma entries,
 * each with path data already flattened to absolute M, L, C and Z commands in drawing coordinates,
 * plus a running bounding box. Ler first collects CSS class rules, flat gradient colours, linear
 * gradients with their href inheritance, and clip shapes. It then walks every tag in order,
 * keeping two parallel stacks, one of transform matrices and one of inherited styles, which
 * container tags push and their closing tags pop. Each geometry tag goes through FormaParaPath and
 * LerPath, which turns arcs and quadratics into cubics, and is then transformed and serialized.
 * Arquivo caches results per file and modification time, and Desenho offers colour queries,
 * recolouring, a core box and XAML output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BriveVo {
    static class Svg {
        /// <summary>
        /// All numbers are parsed and formatted with the invariant culture, so '.' is the decimal
        /// separator whatever the system locale is.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Group 1 is "/" on closing tags, group 2 is the element name, group 3 is the raw
        /// attribute text and group 4 is "/" on self-closing tags. Comments, doctypes and
        /// "&lt;?xml" never match, because the name must start with a letter.
        /// </summary>
        public static readonly Regex Tag = new Regex(@"<(/?)([a-zA-Z][\w:.-]*)([^>]*?)(/?)>", RegexOptions.Compiled);
        /// <summary>
        /// Only double-quoted attribute values are captured, so attributes written with single
        /// quotes are not read at all.
        /// </summary>
        static readonly Regex Attr = new Regex("([\\w:.-]+)\\s*=\\s*\"([^\"]*)\"", RegexOptions.Compiled);
        /// <summary>
        /// Matches SVG-style numbers such as "-1.5e3", ".5" or "3.". Because a number ends at a
        /// second dot or a sign, "10-5" yields 10 and -5, and "1.5.5" yields 1.5 and .5.
        /// </summary>
        static readonly Regex Num = new Regex(@"[-+]?(?:\d*\.\d+|\d+\.?)(?:[eE][-+]?\d+)?", RegexOptions.Compiled);
        /// <summary>
        /// Same number pattern as Num, plus single letters, so a path string becomes one stream of
        /// command letters and numbers.
        /// </summary>
        static readonly Regex Tok = new Regex(@"[a-zA-Z]|[-+]?(?:\d*\.\d+|\d+\.?)(?:[eE][-+]?\d+)?", RegexOptions.Compiled);
        /// <summary>
        /// Elements that produce a shape. They never push the style and matrix stacks, and their
        /// closing tags never pop them.
        /// </summary>
        public static readonly HashSet<string> Geo = new HashSet<string> { "path", "polygon", "polyline", "line", "rect", "circle", "ellipse" };
        /// <summary>
        /// Short and long hex colours that Cor passes through exactly as written.
        /// </summary>
        static readonly Regex Hex6 = new Regex("^#[0-9a-fA-F]{6}$|^#[0-9a-fA-F]{3}$");
        /// <summary>
        /// Keyed by file path plus last write time in ticks, so an edited file is read again. The
        /// shown code only adds entries to it.
        /// </summary>
        static readonly Dictionary<string, Desenho> cache = new Dictionary<string, Desenho>();
        // elementos cujo conteúdo não é desenhado diretamente
        static readonly HashSet<string> Ocultos = new HashSet<string> { "defs", "clipPath", "mask", "symbol", "pattern" };

        /// <summary>
        /// Pulls every number out of the text in order and ignores commas, spaces and letters. For
        /// example "10,20 30" gives [10, 20, 30], and null gives an empty list. It is also used to
        /// read coordinates back out of generated path strings.
        /// </summary>
        public static List<double> Nums(string t) {
            var R = new List<double>();
            foreach (Match m in Num.Matches(t ?? "")) R.Add(double.Parse(m.Value, Inv));
            return R;
        }

        /// <summary>
        /// If the same attribute name appears twice, the later value wins, but the name keeps its
        /// first position in Ordem.
        /// </summary>
        public static Atributos LerAtributos(string t) {
            var A = new Atributos();
            foreach (Match m in Attr.Matches(t)) A[m.Groups[1].Value] = m.Groups[2].Value;
            return A;
        }

        /// <summary>
        /// Matrices are six values [a, b, c, d, e, f] as in SVG matrix(), mapping x' = a·x + c·y +
        /// e and y' = b·x + d·y + f.
        /// </summary>
        public static double[] Id() { return new double[] { 1, 0, 0, 1, 0, 0 }; }

        /// <summary>
        /// Returns A·B, so applying the result to a point means applying B first and then A. For
        /// example, Mul(translate(10,0), scale(2)) maps (1,0) to (12,0).
        /// </summary>
        public static double[] Mul(double[] A, double[] B) {
            return new double[] {
                A[0] * B[0] + A[2] * B[1], A[1] * B[0] + A[3] * B[1],
                A[0] * B[2] + A[2] * B[3], A[1] * B[2] + A[3] * B[3],
                A[0] * B[4] + A[2] * B[5] + A[4], A[1] * B[4] + A[3] * B[5] + A[5] };
        }

        public static void Ap(double[] M, double x, double y, out double rx, out double ry) {
            rx = M[0] * x + M[2] * y + M[4];
            ry = M[1] * x + M[3] * y + M[5];
        }

        /// <summary>
        /// Each function found in the list is post-multiplied onto M, so the rightmost function
        /// acts on points first. In "translate(10) scale(2)" the scale is applied before the shift.
        /// A matrix() without exactly six numbers, or an unknown name, leaves T null and is
        /// skipped.
        /// </summary>
        public static double[] Transform(string t) {
            var M = Id();
            if (string.IsNullOrEmpty(t)) return M;
            foreach (Match m in Regex.Matches(t, @"(matrix|translate|scale|rotate|skewX|skewY)\s*\(([^)]*)\)")) {
                var v = Nums(m.Groups[2].Value);
                double[] T = null;
                switch (m.Groups[1].Value) {
                    case "matrix":
                        if (v.Count == 6) T = v.ToArray();
                        break;
                    case "translate":
                        // A missing ty defaults to 0.
                        T = new double[] { 1, 0, 0, 1, v[0], v.Count > 1 ? v[1] : 0 };
                        break;
                    case "scale":
                        // A single value scales both axes evenly.
                        T = new double[] { v[0], 0, 0, v.Count > 1 ? v[1] : v[0], 0, 0 };
                        break;
                    // For example, rotate(90) gives cs≈0 and sn=1, which maps (1,0) to (0,1).
                    case "rotate": {
                        var ang = v[0] * Math.PI / 180;
                        var cs = Math.Cos(ang);
                        var sn = Math.Sin(ang);
                        T = new double[] { cs, sn, -sn, cs, 0, 0 };
                        // When both centre coordinates are given, the rotation is wrapped as
                        // translate(cx,cy)·R·translate(-cx,-cy), so the centre stays fixed. With
                        // only one extra value the rotation is about the origin.
                        if (v.Count > 2)
                            T = Mul(Mul(new double[] { 1, 0, 0, 1, v[1], v[2] }, T), new double[] { 1, 0, 0, 1, -v[1], -v[2] });
                        break;
                    }
                    case "skewX":
                        T = new double[] { 1, 0, Math.Tan(v[0] * Math.PI / 180), 1, 0, 0 };
                        break;
                    case "skewY":
                        T = new double[] { 1, Math.Tan(v[0] * Math.PI / 180), 0, 1, 0, 0 };
                        break;
                }
                if (T != null) M = Mul(M, T);
            }
            return M;
        }

        /// <summary>
        /// Walks the token stream while tracking the current point (x, y), the subpath start (x0,
        /// y0), the last cubic second control (cx, cy), the last quadratic control (qx, qy) and the
        /// previous command type in ant. These are needed to reflect controls for S and T. The
        /// output holds only absolute M, L, C and Z segments: H and V become L, Q and T become C,
        /// and A becomes cubics through Arco.
        /// </summary>
        public static List<Seg> LerPath(string d) {
            var tk = new List<string>();
            foreach (Match m in Tok.Matches(d ?? "")) tk.Add(m.Value);
            var R = new List<Seg>();
            int i = 0;
            char cmd = '\0', ant = '\0';
            double x = 0, y = 0, x0 = 0, y0 = 0, cx = 0, cy = 0, qx = 0, qy = 0;
            // Consumes and parses the next token, advancing i.
            Func<double> num = () => double.Parse(tk[i++], Inv);
            Func<int, bool> letra = (j) => j < tk.Count && char.IsLetter(tk[j][0]);
            // When a number comes where a command letter is expected, the previous command is
            // reused. So "L 1 2 3 4" yields two lines. Numbers that come before any command are
            // skipped.
            while (i < tk.Count) {
                if (letra(i)) cmd = tk[i++][0];
                else if (cmd == 0) { i++; continue; }
                bool rel = char.IsLower(cmd);
                char t = char.ToUpperInvariant(cmd);
                // Relative commands add the current point to their coordinates, and absolute
                // commands add zero.
                double bx = rel ? x : 0, by = rel ? y : 0;
                // Z takes no numbers and moves the current point back to the subpath start.
                if (t == 'Z') {
                    R.Add(new Seg { T = 'Z' });
                    x = x0; y = y0;
                    ant = 'Z';
                } else if (i < tk.Count && !letra(i)) {
                    switch (t) {
                        case 'M':
                            x = bx + num(); y = by + num();
                            x0 = x; y0 = y;
                            R.Add(new Seg { T = 'M', X = x, Y = y });
                            // Further coordinate pairs after a moveto are implicit linetos, so the
                            // command switches to l or L. The continue skips the ant update, so
                            // ant stays 'M'.
                            cmd = rel ? 'l' : 'L';
                            ant = 'M';
                            continue;
                        case 'L':
                            x = bx + num(); y = by + num();
                            R.Add(new Seg { T = 'L', X = x, Y = y });
                            break;
                        case 'H':
                            x = bx + num();
                            R.Add(new Seg { T = 'L', X = x, Y = y });
                            break;
                        case 'V':
                            y = by + num();
                            R.Add(new Seg { T = 'L', X = x, Y = y });
                            break;
                        case 'C': {
                            double c1x = bx + num(), c1y = by + num();
                            double c2x = bx + num(), c2y = by + num();
                            x = bx + num(); y = by + num();
                            R.Add(new Seg { T = 'C', X1 = c1x, Y1 = c1y, X2 = c2x, Y2 = c2y, X = x, Y = y });
                            cx = c2x; cy = c2y;
                            break;
                        }
                        case 'S': {
                            // The first control point is the previous cubic's second control
                            // mirrored through the current point, but only if the previous command
                            // was C or S. Otherwise it is the current point. For example, a
                            // previous control of (8,10) and a current point of (10,10) give
                            // (12,10).
                            bool refl = ant == 'C' || ant == 'S';
                            double c1x = refl ? 2 * x - cx : x;
                            double c1y = refl ? 2 * y - cy : y;
                            double c2x = bx + num(), c2y = by + num();
                            x = bx + num(); y = by + num();
                            R.Add(new Seg { T = 'C', X1 = c1x, Y1 = c1y, X2 = c2x, Y2 = c2y, X = x, Y = y });
                            cx = c2x; cy = c2y;
                            break;
                        }
                        case 'Q':
                        case 'T': {
                            double qcx, qcy;
                            if (t == 'Q') {
                                qcx = bx + num(); qcy = by + num();
                            } else {
                                // Reflection for T works like S, but only after Q or T, and it
                                // uses the stored quadratic control.
                                bool refl = ant == 'Q' || ant == 'T';
                                qcx = refl ? 2 * x - qx : x;
                                qcy = refl ? 2 * y - qy : y;
                            }
                            double ex = bx + num(), ey = by + num();
                            // The quadratic becomes an exact cubic whose controls sit two thirds
                            // of the way from each end toward the quadratic control. For example,
                            // start (0,0), control (3,3) and end (6,0) give C1 = (2,2) and C2 =
                            // (4,2).
                            R.Add(new Seg {
                                T = 'C',
                                X1 = x + 2.0 / 3 * (qcx - x), Y1 = y + 2.0 / 3 * (qcy - y),
                                X2 = ex + 2.0 / 3 * (qcx - ex), Y2 = ey + 2.0 / 3 * (qcy - ey),
                                X = ex, Y = ey });
                            qx = qcx; qy = qcy;
                            x = ex; y = ey;
                            break;
                        }
                        case 'A': {
                            // The radii and the rotation are never shifted by the relative base,
                            // and only the endpoint is. Any nonzero flag value counts as set.
                            double rx = num(), ry = num(), phi = num(), fa = num(), fs = num();
                            double ex = bx + num(), ey = by + num();
                            Arco(R, x, y, rx, ry, phi, fa != 0, fs != 0, ex, ey);
                            x = ex; y = ey;
                            break;
                        }
                        // An unrecognised command letter skips one following token on each pass
                        // through the loop.
                        default:
                            i++;
                            break;
                    }
                    ant = t;
                }
            }
            return R;
        }

        /// <summary>
        /// Converts an endpoint-form elliptical arc to centre form and emits it as cubic Béziers of
        /// at most 90 degrees each. If either radius is zero, the arc becomes a straight line to
        /// the endpoint.
        /// </summary>
        static void Arco(List<Seg> o, double x1, double y1, double rx, double ry, double phi, bool fa, bool fs, double x2, double y2) {
            if (rx == 0 || ry == 0) {
                o.Add(new Seg { T = 'L', X = x2, Y = y2 });
                return;
            }
            rx = Math.Abs(rx);
            ry = Math.Abs(ry);
            double ang = phi * Math.PI / 180;
            double cp = Math.Cos(ang), sp = Math.Sin(ang);
            // (xl, yl) is half the start-to-end vector, rotated into the ellipse's axis frame.
            double dx = (x1 - x2) / 2, dy = (y1 - y2) / 2;
            double xl = cp * dx + sp * dy;
            double yl = -sp * dx + cp * dy;
            // When lam > 1, the radii are too small to reach both endpoints, so both are scaled up
            // by sqrt(lam) until the ellipse just fits.
            double lam = xl * xl / (rx * rx) + yl * yl / (ry * ry);
            if (lam > 1) {
                rx *= Math.Sqrt(lam);
                ry *= Math.Sqrt(lam);
            }
            double num = rx * rx * ry * ry - rx * rx * yl * yl - ry * ry * xl * xl;
            double den = rx * rx * yl * yl + ry * ry * xl * xl;
            // Math.Max keeps rounding from producing the square root of a small negative number
            // after scaling. The sign picks one of the two possible centres: negative when the
            // large-arc and sweep flags are equal.
            double z = Math.Sqrt(Math.Max(0, num / den)) * (fa == fs ? -1 : 1);
            double cxl = z * rx * yl / ry;
            double cyl = -z * ry * xl / rx;
            double cx = cp * cxl - sp * cyl + (x1 + x2) / 2;
            double cy = sp * cxl + cp * cyl + (y1 + y2) / 2;
            Func<double, double, double, double, double> angulo = (ux, uy, vx, vy) => Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy);
            // angulo returns the signed angle from vector u to vector v. t1 is the start angle on
            // the unit circle, and dt is the sweep from the start point to the end point.
            double t1 = angulo(1, 0, (xl - cxl) / rx, (yl - cyl) / ry);
            double dt = angulo((xl - cxl) / rx, (yl - cyl) / ry, (-xl - cxl) / rx, (-yl - cyl) / ry);
            // The sweep's sign is forced to match the sweep flag by adding or removing a full
            // turn.
            if (!fs && dt > 0) dt -= 2 * Math.PI;
            else if (fs && dt < 0) dt += 2 * Math.PI;
            // The arc is split into n equal pieces of at most π/2. For example, a half turn (dt =
            // π) gives n = 2.
            int n = (int)Math.Ceiling(Math.Abs(dt) / (Math.PI / 2));
            double passo = dt / n;
            // q is the handle length factor for a cubic approximating an arc of angle passo. A
            // quarter circle of radius 1 gives q = 4/3·tan(π/8) ≈ 0.5523.
            double q = 4.0 / 3 * Math.Tan(passo / 4);
            // Returns the point on the rotated ellipse at parameter t, followed by its derivative.
            // The derivative, scaled by q, sets each control point along the tangent.
            Func<double, double[]> ponto = (t) => {
                double c = Math.Cos(t), s = Math.Sin(t);
                return new double[] {
                    cx + rx * c * cp - ry * s * sp, cy + rx * c * sp + ry * s * cp,
                    -rx * s * cp - ry * c * sp, -rx * s * sp + ry * c * cp };
            };
            for (int k = 0; k < n; k++) {
                var u = ponto(t1 + k * passo);
                var v = ponto(t1 + (k + 1) * passo);
                o.Add(new Seg { T = 'C', X1 = u[0] + q * u[2], Y1 = u[1] + q * u[3], X2 = v[0] - q * v[2], Y2 = v[1] - q * v[3], X = v[0], Y = v[1] });
            }
        }

        /// <summary>
        /// Formats with at most three decimals and no trailing zeros. For example, 1.23456 gives
        /// "1.235" and 2.0 gives "2".
        /// </summary>
        static string F(double v) { return v.ToString("0.###", Inv); }

        /// <summary>
        /// A missing or unparseable attribute gives 0, and that includes values with units or
        /// percentages such as "10px".
        /// </summary>
        public static double D(Atributos A, string k) {
            var s = A[k];
            double v;
            if (s == null || !double.TryParse(s, NumberStyles.Float, Inv, out v)) return 0;
            return v;
        }

        /// <summary>
        /// Builds path data for one geometry element from its attributes. It returns null for any
        /// name outside these cases.
        /// </summary>
        public static string FormaParaPath(string nome, Atributos A) {
            switch (nome) {
                case "path":
                    return A["d"] ?? "";
                case "polygon":
                case "polyline": {
                    var P = Nums(A["points"]);
                    var S = new StringBuilder();
                    // Numbers are taken in pairs, so an odd trailing coordinate is ignored. A
                    // polygon is closed with Z and a polyline is left open.
                    for (int k = 0; k + 1 < P.Count; k += 2)
                        S.Append(k == 0 ? "M" : "L").Append(F(P[k])).Append(' ').Append(F(P[k + 1]));
                    return S.ToString() + (nome == "polygon" ? "Z" : "");
                }
                case "line":
                    return "M" + F(D(A, "x1")) + " " + F(D(A, "y1")) + "L" + F(D(A, "x2")) + " " + F(D(A, "y2"));
                case "rect": {
                    double x = D(A, "x"), y = D(A, "y"), w = D(A, "width"), h = D(A, "height");
                    // rx and ry each fall back to the other, and then each is clamped to half the
                    // width or height. For example, width 10, height 4 and rx = 3 give ry = 2. If
                    // only ry ends at zero, Arco draws the corners as straight lines.
                    double rx = A.Tem("rx") ? D(A, "rx") : D(A, "ry");
                    double ry = A.Tem("ry") ? D(A, "ry") : rx;
                    rx = Math.Min(rx, w / 2);
                    ry = Math.Min(ry, h / 2);
                    if (rx <= 0) return "M" + F(x) + " " + F(y) + "H" + F(x + w) + "V" + F(y + h) + "H" + F(x) + "Z";
                    // The four corner arcs use sweep flag 1, so the outline runs clockwise from
                    // the top edge.
                    var a = "A" + F(rx) + " " + F(ry) + " 0 0 1 ";
                    return "M" + F(x + rx) + " " + F(y) + "H" + F(x + w - rx) + a + F(x + w) + " " + F(y + ry)
                        + "V" + F(y + h - ry) + a + F(x + w - rx) + " " + F(y + h)
                        + "H" + F(x + rx) + a + F(x) + " " + F(y + h - ry)
                        + "V" + F(y + ry) + a + F(x + rx) + " " + F(y) + "Z";
                }
                case "ellipse":
                case "circle": {
                    double cx = D(A, "cx"), cy = D(A, "cy");
                    double rx = nome == "circle" ? D(A, "r") : D(A, "rx");
                    double ry = nome == "circle" ? D(A, "r") : D(A, "ry");
                    // Four quarter arcs go through the right, bottom, left and top extremes and
                    // return to the start.
                    var a = "A" + F(rx) + " " + F(ry) + " 0 0 1 ";
                    return "M" + F(cx + rx) + " " + F(cy) + a + F(cx) + " " + F(cy + ry) + a + F(cx - rx) + " " + F(cy)
                        + a + F(cx) + " " + F(cy - ry) + a + F(cx + rx) + " " + F(cy) + "Z";
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null for empty or unrecognised values, which callers treat as "keep the
        /// inherited colour". It returns "" for none or transparent, which means no paint. A
        /// url(#id) value gives the gradient's flat colour from grad, or grey if the id is not
        /// there. Hex values pass through as written, and only three colour names are known.
        /// </summary>
        static string Cor(string v, Dictionary<string, string> grad) {
            if (string.IsNullOrEmpty(v)) return null;
            v = v.Trim();
            if (v == "none" || v == "transparent") return "";
            if (v.StartsWith("url(")) {
                var id = Regex.Match(v, "#([^)]+)").Groups[1].Value;
                string g;
                return grad.TryGetValue(id, out g) ? g : "#808080";
            }
            if (Hex6.IsMatch(v)) return v;
            var m = Regex.Match(v, @"rgb\(\s*([\d.]+%?)\s*,\s*([\d.]+%?)\s*,\s*([\d.]+%?)\s*\)");
            if (m.Success) {
                // A percentage is scaled by 2.55 and rounded. For example, rgb(100%,0,50%) gives
                // FF, 00 and Math.Round(127.5) = 128, which is 80, so the result is "#FF0080".
                Func<string, int> canal = (s) => s.EndsWith("%")
                    ? (int)Math.Round(double.Parse(s.TrimEnd('%'), Inv) * 2.55)
                    : (int)double.Parse(s, Inv);
                return "#" + canal(m.Groups[1].Value).ToString("X2") + canal(m.Groups[2].Value).ToString("X2") + canal(m.Groups[3].Value).ToString("X2");
            }
            switch (v.ToLowerInvariant()) {
                case "black": return "#000000";
                case "white": return "#FFFFFF";
                case "red": return "#FF0000";
                default: return null;
            }
        }

        /// <summary>
        /// Splits CSS declarations on ';'. Parts with no colon, or with nothing before the colon,
        /// are dropped, and a later duplicate overwrites an earlier one.
        /// </summary>
        static Dictionary<string, string> Estilo(string s) {
            var R = new Dictionary<string, string>();
            foreach (var p in (s ?? "").Split(';')) {
                int k = p.IndexOf(':');
                if (k > 0) R[p.Substring(0, k).Trim()] = p.Substring(k + 1).Trim();
            }
            return R;
        }

        public static Desenho Ler(string txt) {
            var D = new Desenho();

            var Classes = new Dictionary<string, Dictionary<string, string>>();
            // Every ".name { … }" anywhere in the text is read. The class name is the one just
            // before the brace, and a later rule for the same class replaces the earlier map
            // instead of merging with it.
            foreach (Match m in Regex.Matches(txt, @"\.([\w-]+)\s*\{([^}]*)\}"))
                Classes[m.Groups[1].Value] = Estilo(m.Groups[2].Value);

            var GradCor = new Dictionary<string, string>();
            // Maps each linear or radial gradient id to its first stop colour, given either as an
            // attribute or in a style. This flat colour is used wherever the gradient itself is
            // not drawn. The backreference requires the closing tag to be of the same gradient
            // type.
            foreach (Match m in Regex.Matches(txt, "<(linear|radial)Gradient[^>]*id=\"([^\"]+)\"[^>]*>(.*?)</\\1Gradient>", RegexOptions.Singleline)) {
                var s = Regex.Match(m.Groups[3].Value, "stop-color\\s*[:=]\\s*\"?(#[0-9a-fA-F]{3,6}|rgb\\([^)]*\\))");
                if (s.Success) GradCor[m.Groups[2].Value] = Cor(s.Groups[1].Value, GradCor) ?? "#808080";
            }

            var Degrades = new Dictionary<string, Degrade>();
            // Only linear gradients get full geometry. The self-closing form fills group 1 and has
            // no stops, so it depends on href inheritance.
            foreach (Match m in Regex.Matches(txt, "<linearGradient\\b([^>]*?)/>|<linearGradient\\b([^>]*?[^/])>(.*?)</linearGradient>", RegexOptions.Singleline)) {
                var A = LerAtributos(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
                var id = A["id"];
                if (id == null) continue;
                var G = new Degrade();
                // Unless gradientUnits is userSpaceOnUse, the endpoints are fractions of the
                // shape's bounds. They are resolved per shape in the drawing loop.
                G.Usuario = A["gradientUnits"] == "userSpaceOnUse";
                G.X1 = A["x1"] != null ? Pct(A["x1"]) : 0;
                G.Y1 = A["y1"] != null ? Pct(A["y1"]) : 0;
                G.X2 = A["x2"] != null ? Pct(A["x2"]) : 1;
                G.Y2 = A["y2"] != null ? Pct(A["y2"]) : 0;
                // Marks that the gradient sets its own x1 or x2, so an href parent's geometry is
                // not copied over it.
                G.Tem = A["x1"] != null || A["x2"] != null;
                G.T = A["gradientTransform"] != null ? Transform(A["gradientTransform"]) : null;
                G.Href = (A["xlink:href"] ?? A["href"] ?? "").TrimStart('#');
                foreach (Match st in Regex.Matches(m.Groups[3].Value, "<stop\\b([^>]*)>")) {
                    var S = LerAtributos(st.Groups[1].Value);
                    string sc;
                    // A stop-color in the style takes priority over the attribute. Stops whose
                    // colour is none or unrecognised are dropped, and offsets such as "50%" become
                    // 0.5, clamped to 0..1.
                    if (!Estilo(S["style"]).TryGetValue("stop-color", out sc)) sc = S["stop-color"];
                    var cor = Cor(sc, GradCor);
                    if (!string.IsNullOrEmpty(cor)) {
                        double off = S["offset"] != null ? Pct(S["offset"]) : 0;
                        G.Paradas.Add(new KeyValuePair<double, string>(Math.Max(0, Math.Min(1, off)), cor));
                    }
                }
                Degrades[id] = G;
            }

            // herança via href: paradas e geometria do degradê referenciado
            foreach (var G in Degrades.Values) {
                // Each gradient follows its href chain through at most eight links, which stops
                // reference cycles. It takes stops from the nearest ancestor that has any, but
                // only when it has none of its own. It takes geometry and units from the nearest
                // ancestor that declares x1 or x2.
                int n = 0;
                Degrade atual = G, pai;
                for (; G.Href.Length > 0 && Degrades.TryGetValue(atual.Href, out pai) && n++ < 8; atual = pai) {
                    if (G.Paradas.Count == 0) G.Paradas.AddRange(pai.Paradas);
                    if (!G.Tem && pai.Tem) {
                        G.X1 = pai.X1; G.Y1 = pai.Y1; G.X2 = pai.X2; G.Y2 = pai.Y2;
                        G.Usuario = pai.Usuario;
                        G.Tem = true;
                    }
                    if (pai.Href.Length == 0) break;
                }
            }

            var Clips = new Dictionary<string, string>();
            // Only the first geometry element inside each clipPath is used. It is stored as plain
            // path text and later mapped with the matrix of the element that refers to it.
            foreach (Match m in Regex.Matches(txt, "<clipPath\\b([^>]*)>(.*?)</clipPath>", RegexOptions.Singleline)) {
                var A = LerAtributos(m.Groups[1].Value);
                if (A["id"] == null) continue;
                var f = Tag.Match(m.Groups[2].Value);
                while (f.Success && !Geo.Contains(f.Groups[2].Value)) f = f.NextMatch();
                if (f.Success) Clips[A["id"]] = FormaParaPath(f.Groups[2].Value, LerAtributos(f.Groups[3].Value));
            }

            // Both stacks always keep their root entry, and they are pushed and popped together.
            // Opening tags that are neither self-closing nor geometry push, and non-geometry
            // closing tags pop while more than the root remains.
            var PilhaM = new Stack<double[]>();
            PilhaM.Push(Id());
            // fill, stroke, stroke-width, fill-rule, degradê, recorte
            var PilhaE = new Stack<string[]>();
            // Root style: black fill, no stroke, width 1, nonzero fill rule, no gradient and no
            // clip.
            PilhaE.Push(new string[] { "#000000", null, "1", "nonzero", "", "" });
            // Counts open hidden containers. Shapes are drawn only when it is zero, so clip-path
            // shapes are used only through Clips.
            int oculto = 0;

            foreach (Match tg in Tag.Matches(txt)) {
                var nome = tg.Groups[2].Value;
                bool fecha = tg.Groups[1].Value == "/";
                bool vazio = tg.Groups[4].Value == "/";
                if (fecha) {
                    if (Ocultos.Contains(nome)) oculto--;
                    if (PilhaM.Count > 1 && !Geo.Contains(nome)) {
                        PilhaM.Pop();
                        PilhaE.Pop();
                    }
                    continue;
                }

                var A = LerAtributos(tg.Groups[3].Value);
                var Mpai = PilhaM.Peek();
                var E = PilhaE.Peek();
                // These start as the inherited values, and the element's own properties then
                // overwrite them before they are pushed for its children.
                string fill = E[0], stroke = E[1], largura = E[2], regra = E[3], grad = E[4], clip = E[5];

                var cp = A["clip-path"];
                if (cp != null) {
                    var cm = Regex.Match(cp, @"url\(\s*#([^)\s]+)\s*\)");
                    // A clip-path value that is not url(...), such as "none", clears the inherited
                    // clip.
                    clip = cm.Success ? cm.Groups[1].Value : "";
                }

                // Order of precedence: class rules first, then presentation attributes, then the
                // inline style, with each later source overwriting the earlier ones.
                var Props = new Dictionary<string, string>();
                foreach (var cls in (A["class"] ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                    Dictionary<string, string> est;
                    if (Classes.TryGetValue(cls, out est))
                        foreach (var kv in est) Props[kv.Key] = kv.Value;
                }
                foreach (var k in new string[] { "fill", "stroke", "stroke-width", "fill-rule" })
                    if (A[k] != null) Props[k] = A[k];
                foreach (var kv in Estilo(A["style"])) Props[kv.Key] = kv.Value;

                string val;
                if (Props.TryGetValue("fill", out val)) {
                    // An unrecognised fill keeps the inherited colour. Any fill that is not
                    // url(#…) clears the inherited gradient id, and url(#g) leaves the flat
                    // fallback colour in fill and the id in grad.
                    fill = Cor(val, GradCor) ?? fill;
                    var gm = Regex.Match(val ?? "", @"url\(\s*#([^)\s]+)\s*\)");
                    grad = gm.Success ? gm.Groups[1].Value : "";
                }
                if (Props.TryGetValue("stroke", out val)) stroke = Cor(val, GradCor) ?? stroke;
                if (Props.TryGetValue("stroke-width", out val)) largura = val;
                if (Props.TryGetValue("fill-rule", out val)) regra = val.Trim();

                // The element's matrix is the parent matrix times its own transform. For geometry
                // it is used only for that shape.
                var M = A["transform"] != null ? Mul(Mpai, Transform(A["transform"])) : Mpai;
                // Self-closing containers and geometry tags are never pushed, because no closing
                // tag would pop them.
                bool empilha = !vazio && !Geo.Contains(nome);
                if (Ocultos.Contains(nome) && !vazio) oculto++;

                if (Geo.Contains(nome) && oculto == 0) {
                    var Segs = LerPath(FormaParaPath(nome, A));
                    // The even-odd rule is used only when fill-rule is exactly "evenodd".
                    var Fm = new Forma { EvenOdd = regra == "evenodd" };
                    // The "" returned by Cor for none becomes null, which means this paint is not
                    // drawn.
                    Fm.Fill = string.IsNullOrEmpty(fill) ? null : fill;
                    Fm.CmykFill = A["data-cmyk"];
                    Fm.CmykStroke = A["data-cmyk-stroke"];
                    Fm.Stroke = string.IsNullOrEmpty(stroke) ? null : stroke;
                    // The square root of |det| is the mean scale of the matrix. For example,
                    // scale(2,8) gives 4. A stroke width of "2px" reads as 2 via Num, and a width
                    // with no number becomes 1 times the scale.
                    double escala = Math.Sqrt(Math.Abs(M[0] * M[3] - M[1] * M[2]));
                    Fm.Traco = Num.IsMatch(largura ?? "") ? double.Parse(Num.Match(largura).Value, Inv) * escala : escala;

                    // Shapes with neither fill nor stroke produce no Forma and leave the bounding
                    // box unchanged.
                    if (Fm.Fill != null || Fm.Stroke != null) {
                        // Saves the box as it was before this shape, so a clip can replace this
                        // shape's contribution to it.
                        double bx0 = D.X0, by0 = D.Y0, bx1 = D.X1, by1 = D.Y1;
                        var S = new StringBuilder();
                        // Each segment is transformed and written as command letters with
                        // comma-separated coordinates. For cubics the box also takes in both
                        // control points, so it can be larger than the curve itself.
                        foreach (var sg in Segs) {
                            double px, py;
                            switch (sg.T) {
                                case 'M':
                                case 'L':
                                    Ap(M, sg.X, sg.Y, out px, out py);
                                    S.Append(sg.T).Append(F(px)).Append(',').Append(F(py)).Append(' ');
                                    Caixa(D, px, py);
                                    break;
                                case 'C': {
                                    Ap(M, sg.X1, sg.Y1, out px, out py);
                                    double qx, qy, ex, ey;
                                    Ap(M, sg.X2, sg.Y2, out qx, out qy);
                                    Ap(M, sg.X, sg.Y, out ex, out ey);
                                    S.Append('C').Append(F(px)).Append(',').Append(F(py)).Append(' ')
                                     .Append(F(qx)).Append(',').Append(F(qy)).Append(' ')
                                     .Append(F(ex)).Append(',').Append(F(ey)).Append(' ');
                                    Caixa(D, ex, ey);
                                    Caixa(D, px, py);
                                    Caixa(D, qx, qy);
                                    break;
                                }
                                case 'Z':
                                    S.Append("Z ");
                                    break;
                            }
                        }
                        Fm.Dados = S.ToString().Trim();

                        Degrade G;
                        // A gradient is drawn only for a filled shape whose fill names a known
                        // linear gradient with at least two stops. Otherwise only the flat colour
                        // from GradCor remains.
                        if (Fm.Fill != null && grad.Length > 0 && Degrades.TryGetValue(grad, out G) && G.Paradas.Count >= 2) {
                            double gx1 = G.X1, gy1 = G.Y1, gx2 = G.X2, gy2 = G.Y2;
                            // Fractions are mapped onto the bounds of the untransformed segment
                            // endpoints, without control points. For example, if x runs from 10 to
                            // 30, x1 = 0.5 gives 20.
                            if (!G.Usuario) {
                                double mx0 = 1e30, my0 = 1e30, mx1 = -1e30, my1 = -1e30;
                                foreach (var sg in Segs) {
                                    if (sg.T == 'Z') continue;
                                    mx0 = Math.Min(mx0, sg.X);
                                    my0 = Math.Min(my0, sg.Y);
                                    mx1 = Math.Max(mx1, sg.X);
                                    my1 = Math.Max(my1, sg.Y);
                                }
                                gx1 = mx0 + gx1 * (mx1 - mx0);
                                gx2 = mx0 + gx2 * (mx1 - mx0);
                                gy1 = my0 + gy1 * (my1 - my0);
                                gy2 = my0 + gy2 * (my1 - my0);
                            }
                            // The gradientTransform acts in the gradient's own space before the
                            // element matrix, so G holds absolute drawing coordinates.
                            var MG = G.T != null ? Mul(M, G.T) : M;
                            double ax, ay, bx, by;
                            Ap(MG, gx1, gy1, out ax, out ay);
                            Ap(MG, gx2, gy2, out bx, out by);
                            Fm.G = new double[] { ax, ay, bx, by };
                            Fm.Paradas = G.Paradas.OrderBy(p => p.Key).ToList();
                            // Stops are sorted by offset, and Fill becomes the first stop's
                            // colour, so colour queries and flat fallbacks see a real colour.
                            Fm.Fill = Fm.Paradas[0].Value;
                        }

                        string rec;
                        if (clip.Length > 0 && Clips.TryGetValue(clip, out rec)) {
                            var R = new StringBuilder();
                            // The clip path is parsed again and mapped with this element's matrix,
                            // the same way as its own shape.
                            foreach (var sg in LerPath(rec)) {
                                double px, py;
                                switch (sg.T) {
                                    case 'M':
                                    case 'L':
                                        Ap(M, sg.X, sg.Y, out px, out py);
                                        R.Append(sg.T).Append(F(px)).Append(',').Append(F(py)).Append(' ');
                                        break;
                                    case 'C': {
                                        Ap(M, sg.X1, sg.Y1, out px, out py);
                                        double qx, qy, ex, ey;
                                        Ap(M, sg.X2, sg.Y2, out qx, out qy);
                                        Ap(M, sg.X, sg.Y, out ex, out ey);
                                        R.Append('C').Append(F(px)).Append(',').Append(F(py)).Append(' ')
                                         .Append(F(qx)).Append(',').Append(F(qy)).Append(' ')
                                         .Append(F(ex)).Append(',').Append(F(ey)).Append(' ');
                                        break;
                                    }
                                    case 'Z':
                                        R.Append("Z ");
                                        break;
                                }
                            }
                            Fm.Recorte = R.ToString().Trim();
                            // a caixa passa a valer só pelo recorte
                            D.X0 = bx0; D.Y0 = by0; D.X1 = bx1; D.Y1 = by1;
                            // Every number in the clip, control points included, is fed into the
                            // box.
                            var pts = Nums(Fm.Recorte);
                            for (int k = 0; k + 1 < pts.Count; k += 2) Caixa(D, pts[k], pts[k + 1]);
                        }

                        // A shape whose path produced no segments, such as a path with no d, is
                        // dropped.
                        if (Fm.Dados.Length > 0) D.Formas.Add(Fm);
                    }
                }

                if (empilha) {
                    PilhaM.Push(M);
                    PilhaE.Push(new string[] { fill, stroke, largura, regra, grad, clip });
                }
            }
            return D;
        }

        /// <summary>
        /// Reads a number or a percentage as a fraction: "50%" gives 0.5, "0.25" gives 0.25, and
        /// text with no number gives 0.
        /// </summary>
        static double Pct(string v) {
            v = (v ?? "").Trim();
            bool pct = v.EndsWith("%");
            var m = Num.Match(v);
            if (!m.Success) return 0;
            double n = double.Parse(m.Value, Inv);
            return pct ? n / 100 : n;
        }

        /// <summary>
        /// Grows the drawing box to include the point. The ±1e30 starting values mean an empty box.
        /// </summary>
        static void Caixa(Desenho d, double x, double y) {
            if (x < d.X0) d.X0 = x;
            if (y < d.Y0) d.Y0 = y;
            if (x > d.X1) d.X1 = x;
            if (y > d.Y1) d.Y1 = y;
        }

        /// <summary>
        /// An unchanged file returns the same cached instance on every call, so callers share it.
        /// Recolorido builds a copy instead of changing it. Read or parse failures are logged and
        /// give an empty Desenho, for which Vazio is true.
        /// </summary>
        public static Desenho Arquivo(string arq) {
            try {
                Desenho d;
                var chave = arq + "|" + System.IO.File.GetLastWriteTimeUtc(arq).Ticks.ToString();
                if (cache.TryGetValue(chave, out d)) return d;
                d = Ler(System.IO.File.ReadAllText(arq, Encoding.UTF8));
                cache[chave] = d;
                return d;
            } catch (Exception ex) {
                Log.Erro("svg " + arq, ex);
                return new Desenho();
            }
        }

        public static bool TemImagem(string arq) {
            try {
                // A plain case-insensitive text search of the raw file. It does not use the cache,
                // and any read error gives false.
                return System.IO.File.ReadAllText(arq).IndexOf("<image", StringComparison.OrdinalIgnoreCase) >= 0;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// An attribute map that remembers the order in which names were first set, so Montar can
        /// write the attributes back in their original order.
        /// </summary>
        public sealed class Atributos {
            public readonly Dictionary<string, string> V = new Dictionary<string, string>();
            public readonly List<string> Ordem = new List<string>();

            public string this[string k] {
                get {
                    string v;
                    return V.TryGetValue(k, out v) ? v : null;
                }
                set {
                    if (!V.ContainsKey(k)) Ordem.Add(k);
                    V[k] = value;
                }
            }

            public bool Tem(string k) { return V.ContainsKey(k); }
            public void Tirar(string k) { V.Remove(k); }

            /// <summary>
            /// Writes each remaining attribute as ` name="value"` with a leading space, skipping
            /// the names in fora. For example, Montar("d") on id="a" and d="M0 0" gives ` id="a"`.
            /// </summary>
            public string Montar(params string[] fora) {
                var S = new StringBuilder();
                foreach (var k in Ordem)
                    if (V.ContainsKey(k) && Array.IndexOf(fora, k) < 0)
                        S.Append(' ').Append(k).Append("=\"").Append(V[k]).Append('"');
                return S.ToString();
            }
        }

        public sealed class Forma {
            /// <summary>
            /// Path data in absolute drawing coordinates. Xaml shifts it by the box origin only
            /// when writing.
            /// </summary>
            public string Dados;
            /// <summary>
            /// A null Fill or Stroke means that paint is not drawn.
            /// </summary>
            public string Fill;
            public string Stroke;
            /// <summary>
            /// Stroke width already multiplied by the matrix scale.
            /// </summary>
            public double Traco;
            public bool EvenOdd;
            public string CmykFill;
            public string CmykStroke;
            /// <summary>
            /// Gradient start x, start y, end x and end y in the same coordinates as Dados. It
            /// stays null when the shape has no drawable gradient.
            /// </summary>
            public double[] G;
            /// <summary>
            /// Stops sorted by offset, or null when the fill is flat.
            /// </summary>
            public List<KeyValuePair<double, string>> Paradas;
            /// <summary>
            /// Clip path data in the same coordinates as Dados, or null.
            /// </summary>
            public string Recorte;
        }

        sealed class Degrade {
            public double X1;
            public double Y1;
            /// <summary>
            /// These defaults give a left-to-right gradient across the shape's bounds.
            /// </summary>
            public double X2 = 1;
            public double Y2;
            public bool Usuario;
            public double[] T;
            public string Href;
            /// <summary>
            /// True when this gradient, or the ancestor it inherited from, declares x1 or x2.
            /// </summary>
            public bool Tem;
            public List<KeyValuePair<double, string>> Paradas = new List<KeyValuePair<double, string>>();
        }

        public sealed class Desenho {
            public readonly List<Forma> Formas = new List<Forma>();
            /// <summary>
            /// Bounding box of everything drawn. It stays at the ±1e30 sentinels while empty.
            /// </summary>
            public double X0 = 1e30;
            public double Y0 = 1e30;
            public double X1 = -1e30;
            public double Y1 = -1e30;
            /// <summary>
            /// Cached result of Mono, computed on first use.
            /// </summary>
            bool? mono;

            /// <summary>
            /// Also true when the box has no horizontal extent, so a perfectly vertical line alone
            /// counts as empty.
            /// </summary>
            public bool Vazio { get { return Formas.Count == 0 || X1 <= X0; } }

            /// <summary>
            /// Averages the luma of every hex fill and stroke, using weights 0.299, 0.587 and
            /// 0.114, and reports whether it is below one half. For example, one black fill and one
            /// white stroke average exactly 0.5, which is not dark. With no hex colours the result
            /// is false.
            /// </summary>
            public bool Escuro {
                get {
                    double soma = 0;
                    int n = 0;
                    foreach (var f in Formas) {
                        foreach (var c in new string[] { f.Fill, f.Stroke }) {
                            if (string.IsNullOrEmpty(c) || c[0] != '#') continue;
                            var h = c.Substring(1);
                            if (h.Length == 3) h = new string(new char[] { h[0], h[0], h[1], h[1], h[2], h[2] });
                            if (h.Length != 6) continue;
                            int r = Convert.ToInt32(h.Substring(0, 2), 16);
                            int g = Convert.ToInt32(h.Substring(2, 2), 16);
                            int b = Convert.ToInt32(h.Substring(4, 2), 16);
                            soma += (0.299 * r + 0.587 * g + 0.114 * b) / 255;
                            n++;
                        }
                    }
                    return n > 0 && soma / n < 0.5;
                }
            }

            /// <summary>
            /// troca gets each normalised #RRGGBB colour and returns a new colour with its CMYK
            /// value, or null to keep the colour. For gradient stops only the colour part is used,
            /// and Fill then follows the first stop. The box, and the G array by reference, are
            /// copied, and mono is computed again on the copy.
            /// </summary>
            public Desenho Recolorido(Func<string, KeyValuePair<string, string>?> troca) {
                var R = new Desenho { X0 = X0, Y0 = Y0, X1 = X1, Y1 = Y1 };
                foreach (var f in Formas) {
                    var n = new Forma { Dados = f.Dados, Fill = f.Fill, Stroke = f.Stroke, Traco = f.Traco, EvenOdd = f.EvenOdd, CmykFill = f.CmykFill, CmykStroke = f.CmykStroke, G = f.G, Paradas = f.Paradas, Recorte = f.Recorte };
                    if (n.Paradas != null) {
                        n.Paradas = f.Paradas.Select(p => {
                            var t = Norm(p.Value) == null ? (KeyValuePair<string, string>?)null : troca(Norm(p.Value));
                            return t.HasValue ? new KeyValuePair<double, string>(p.Key, t.Value.Key) : p;
                        }).ToList();
                        n.Fill = n.Paradas[0].Value;
                    } else if (Norm(f.Fill) != null) {
                        var t = troca(Norm(f.Fill));
                        if (t.HasValue) {
                            n.Fill = t.Value.Key;
                            n.CmykFill = t.Value.Value;
                        }
                    }
                    if (Norm(f.Stroke) != null) {
                        var t = troca(Norm(f.Stroke));
                        if (t.HasValue) {
                            n.Stroke = t.Value.Key;
                            n.CmykStroke = t.Value.Value;
                        }
                    }
                    R.Formas.Add(n);
                }
                return R;
            }

            // caixa da última forma com pelo menos 40% da área da maior
            public double[] Nucleo() {
                // Each box covers every number in the path data, control points included.
                var Caixas = Formas.Select(f => {
                    var P = Svg.Nums(f.Dados);
                    double x0 = 1e30, y0 = 1e30, x1 = -1e30, y1 = -1e30;
                    for (int k = 0; k + 1 < P.Count; k += 2) {
                        x0 = Math.Min(x0, P[k]);
                        y0 = Math.Min(y0, P[k + 1]);
                        x1 = Math.Max(x1, P[k]);
                        y1 = Math.Max(y1, P[k + 1]);
                    }
                    return new double[] { x0, y0, x1, y1 };
                }).ToList();
                // With no shapes, the whole drawing box is returned.
                if (Caixas.Count == 0) return new double[] { X0, Y0, X1, Y1 };
                // Negative areas are counted as zero when finding the largest. The search then
                // runs from the last shape backward, so later shapes, which are drawn on top, are
                // preferred. For example, areas 100, 30 and 50 give a threshold of 40, and the
                // third box is returned.
                double maior = Caixas.Max(b => Math.Max(0, (b[2] - b[0]) * (b[3] - b[1])));
                for (int k = Caixas.Count - 1; k >= 0; k--) {
                    var b = Caixas[k];
                    if ((b[2] - b[0]) * (b[3] - b[1]) >= 0.4 * maior) return b;
                }
                return new double[] { X0, Y0, X1, Y1 };
            }

            /// <summary>
            /// Lists the distinct normalised colours in drawing order: flat fills and all strokes.
            /// Gradient fills are left out.
            /// </summary>
            public List<string> Cores() {
                var R = new List<string>();
                foreach (var f in Formas) {
                    if (f.Paradas == null) {
                        var c = Norm(f.Fill);
                        if (c != null && !R.Contains(c)) R.Add(c);
                    }
                    var s = Norm(f.Stroke);
                    if (s != null && !R.Contains(s)) R.Add(s);
                }
                return R;
            }

            /// <summary>
            /// Expands short hex to long hex and uppercases it, so "#abc" becomes "#AABBCC". A
            /// value that does not start with '#' or has the wrong length gives null. The digits
            /// are not checked.
            /// </summary>
            public static string Norm(string c) {
                if (string.IsNullOrEmpty(c) || c[0] != '#') return null;
                var h = c.Substring(1);
                if (h.Length == 3) h = new string(new char[] { h[0], h[0], h[1], h[1], h[2], h[2] });
                if (h.Length != 6) return null;
                return "#" + h.ToUpperInvariant();
            }

            /// <summary>
            /// True only when every non-empty fill and stroke is a hex colour dark enough for
            /// Clarear to replace. An empty drawing gives true. The result is computed once and
            /// then reused.
            /// </summary>
            public bool Mono {
                get {
                    if (mono.HasValue) return mono.Value;
                    bool r = true;
                    foreach (var f in Formas) {
                        foreach (var c in new string[] { f.Fill, f.Stroke }) {
                            if (!string.IsNullOrEmpty(c) && Clarear(c) == c) {
                                r = false;
                                break;
                            }
                        }
                    }
                    mono = r;
                    return r;
                }
            }

            /// <summary>
            /// Replaces a colour whose luma is below 0.28 with a fixed light colour and returns any
            /// other value unchanged. For example, #333333 has luma 0.2, so it is replaced.
            /// </summary>
            static string Clarear(string c) {
                if (string.IsNullOrEmpty(c) || c[0] != '#') return c;
                var h = c.Substring(1);
                if (h.Length == 3) h = new string(new char[] { h[0], h[0], h[1], h[1], h[2], h[2] });
                if (h.Length != 6) return c;
                int r = Convert.ToInt32(h.Substring(0, 2), 16);
                int g = Convert.ToInt32(h.Substring(2, 2), 16);
                int b = Convert.ToInt32(h.Substring(4, 2), 16);
                return (0.299 * r + 0.587 * g + 0.114 * b) / 255 < 0.28 ? "#e9e4dc" : c;
            }

            /// <summary>
            /// A Viewbox uniformly scales a Canvas the size of the bounding box into w by h, and
            /// each Path is shifted by -X0 and -Y0 so the box's corner sits at the canvas origin.
            /// When cor is null the original colours are kept. "escuro" lightens dark colours only
            /// if the whole drawing is Mono, and any other value repaints every painted fill and
            /// stroke in that colour.
            /// </summary>
            public string Xaml(double w, double h, string cor) {
                // An empty drawing becomes a placeholder Grid of the requested size.
                if (Vazio) return "<Grid Width='" + Svg.F(w) + "' Height='" + Svg.F(h) + "'/>";
                var S = new StringBuilder("<Viewbox Width='" + Svg.F(w) + "' Height='" + Svg.F(h) + "' Stretch='Uniform'><Canvas Width='" + Svg.F(X1 - X0) + "' Height='" + Svg.F(Y1 - Y0) + "'>");
                foreach (var f in Formas) {
                    // F0 selects the even-odd rule and F1 selects nonzero in WPF path markup.
                    // Clips are always written with even-odd.
                    S.Append("<Path Data='").Append(f.EvenOdd ? "F0 " : "F1 ").Append(f.Dados)
                     .Append("' RenderTransform='1,0,0,1,").Append(Svg.F(-X0)).Append(',').Append(Svg.F(-Y0)).Append("'");
                    if (!string.IsNullOrEmpty(f.Recorte)) S.Append(" Clip='F0 ").Append(f.Recorte).Append("'");
                    string fill, stroke;
                    if (cor == "escuro") {
                        bool m = Mono;
                        fill = m ? Clarear(f.Fill) : f.Fill;
                        stroke = m ? Clarear(f.Stroke) : f.Stroke;
                    } else {
                        fill = cor != null && f.Fill != null ? cor : f.Fill;
                        stroke = cor != null && f.Stroke != null ? cor : f.Stroke;
                    }
                    // Gradients are written only in original or "escuro" mode. A repaint colour
                    // replaces them with a flat fill.
                    bool degrade = f.G != null && f.Paradas != null && (cor == null || cor == "escuro");
                    if (fill != null && !degrade) S.Append(" Fill='").Append(fill).Append("'");
                    // The thickness is held at a small positive minimum, so a zero-width stroke
                    // still produces a valid value.
                    if (stroke != null) S.Append(" Stroke='").Append(stroke).Append("' StrokeThickness='").Append(Svg.F(Math.Max(f.Traco, 0.0001))).Append("'");
                    if (degrade) {
                        // Absolute mapping fits here because G uses the same coordinates as Dados,
                        // and the RenderTransform moves the brush along with the path.
                        S.Append("><Path.Fill><LinearGradientBrush MappingMode='Absolute' StartPoint='" + Svg.F(f.G[0]) + "," + Svg.F(f.G[1]) + "' EndPoint='" + Svg.F(f.G[2]) + "," + Svg.F(f.G[3]) + "'>");
                        foreach (var p in f.Paradas)
                            S.Append("<GradientStop Color='" + p.Value + "' Offset='" + Svg.F(p.Key) + "'/>");
                        S.Append("</LinearGradientBrush></Path.Fill></Path>");
                    } else {
                        S.Append("/>");
                    }
                }
                return S.Append("</Canvas></Viewbox>").ToString();
            }
        }
    }
}
