/*
 * Builds a cut contour and an optional bleed around the shape `s`. A closed shape with no filled
 * PowerClip is duplicated; any other shape is replaced by its silhouette with the PowerClip
 * stripped. The bleed goes behind the source, and PowerClip art is moved into it when possible.
 * Returns the contour, the source when no contour is wanted, or null if a step fails.
 */
using System;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
        private static dynamic Fazer(dynamic s, double sang, bool verCorte, bool verSang, bool redondo,
                             object corCorte, object corSang, System.Collections.Generic.List<object> criados = null)
        {
            bool tPC = Cdr.TemPC(s);
            // A PowerClip with no shapes counts as none, so an empty container takes the duplicate
            // path.
            try { if (tPC && s.PowerClip.Shapes.Count == 0) tPC = false; } catch { }
            dynamic corFundo = CorDoFundo(s);
            bool fechadaSemPC = Cdr.Fechada(s) && !tPC;

            dynamic novaForma;
            if (fechadaSemPC)
            {
                // Clears the cut name on the source before duplicating, so the copy does not
                // inherit it.
                if (Nome(s) == NomeCorte)
                {
                    try { s.Name = ""; } catch { }
                }
                novaForma = s.Duplicate(0, 0);
                if (novaForma == null) return null;
                try { novaForma.ConvertToCurves(); } catch { }
                try { novaForma.Fill.ApplyNoFill(); } catch { }
            }
            else
            {
                novaForma = Silhueta(s);
                if (novaForma == null) return null;
                novaForma = SemPC(novaForma);
                try { novaForma.Fill.ApplyNoFill(); } catch { }
            }

            if (redondo)
            {
                try { novaForma.Fillet(0.2, true); } catch (Exception ex) { Log.Erro("fillet", ex); }
            }
            bool applied = false;
            if (sang > 0 & verSang)
            {
                dynamic sq = CriarSangria(novaForma, sang);
                if (sq == null) return null;
                if (corFundo != null)
                {
                    sq.Fill.ApplyUniformFill(corFundo);
                }
                else if (tPC)
                {
                    sq.Fill.ApplyNoFill();
                }
                else
                {
                    // Falls back to the given colour or a grey of 77,77,77.
                    sq.Fill.ApplyUniformFill(corSang ?? Cdr.App.CreateRGBColor(77, 77, 77));
                }

                sq.Outline.SetNoOutline();
                sq.Name = NomeSangria;
                // Keeps the bleed under the source so the artwork stays visible.
                sq.OrderBackOf(s);
                criados?.Add(sq);
                if (tPC)
                {
                    applied = ArteNaSangria(s, sq);
                    // If the art could not be moved and there is no background colour, a solid
                    // fill keeps the bleed from staying empty.
                    if (!applied && corFundo == null)
                    {
                        sq.Fill.ApplyUniformFill(corSang ?? Cdr.App.CreateRGBColor(77, 77, 77));
                    }
                }
            }
            if (verCorte)
            {
                novaForma.Outline.Type = 1; novaForma.Outline.Width = 0.0762;

                novaForma.Outline.Color.CopyAssign(corCorte ?? CorCutContour());

                novaForma.Name = NomeCorte;

                novaForma.OrderToFront();

                if (fechadaSemPC) { try { s.Outline.SetNoOutline(); } catch { } }
            }
            else
            {
                // With no contour wanted, the working shape only served to build the bleed, so it
                // is deleted and the source is returned.
                if (fechadaSemPC) { try { s.Outline.SetNoOutline(); } catch { } }
                try
                {
                    novaForma.Delete();
                }
                catch { }
                return s;
            }
            // Deletes the source only after its art is in the bleed and a contour replaces it.
            if (tPC & verCorte & applied)
            {
                try
                {
                    ((dynamic)s).Delete();
                }
                catch(Exception x)
                {
                    Log.Erro("remover original", x);
                }
            }
            return novaForma;
        }
    }
}
