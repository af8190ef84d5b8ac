/*
 * Automates PowerClip edits on the current selection through late-bound dynamic calls. Adicionar
 * takes the largest-area selected shape as the container and clips the other selected shapes into
 * it. Limpar deletes clipped contents lying wholly outside their container's box. Only when none
 * were found does it ask before deleting all contents. Separar extracts the contents and selects
 * them. Each action edits inside a Cdr.Desfazer scope and reports a count through Painel.Status.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriveVo
{
internal static class PowerClip
{
    // Área de um objeto (largura × altura).
    private static double Area(dynamic s)
    {
        // A shape whose sizes cannot be read scores 0, so it sorts behind any shape with a
        // positive area.
        try { return (double)s.SizeWidth * (double)s.SizeHeight; } catch { return 0; }
    }

    // Caixa de um objeto (left, bottom, width, height).
    private static void Caixa(dynamic s, out double x, out double y, out double w, out double h)
    {
        x = 0; y = 0; w = 0; h = 0;
        // If GetBoundingBox throws, the box is rebuilt from LeftX, BottomY and the two size
        // properties.
        try { s.GetBoundingBox(out x, out y, out w, out h, false); }
        catch { x = (double)s.LeftX; y = (double)s.BottomY; w = (double)s.SizeWidth; h = (double)s.SizeHeight; }
    }

    // ---------------------------------------------------------------- Adicionar

    public static void Adicionar()
    {
        var sel = Cdr.Selecao();
        if (sel.Count < 2) throw new AvisoException("Selecione a arte e a peça (o recipiente) juntas.");

        // The largest width × height wins, so 200×100 beats 50×50. On equal areas the stable sort
        // keeps the shape that comes earlier in Cdr.Selecao's order.
        dynamic rec = sel.OrderByDescending(s => (object)PowerClip.Area(s)).First();
        var conteudo = sel.Where(s => !object.ReferenceEquals(s, rec)).ToList();

        dynamic app = Painel.Corel.App;
        using (new Cdr.Mm())
        using (new Cdr.Desfazer("BriveVo: adicionar ao PowerClip"))
        {
            // monta um ShapeRange e usa AddToPowerClip
            dynamic lista = app.CreateShapeRange();
            foreach (var s in conteudo) lista.Add((object)s);

            try { lista.AddToPowerClip((object)rec, 0); }
            catch
            {
                // se a versão não aceitar o ShapeRange, adiciona um a um
                foreach (var s in conteudo) ((dynamic)s).AddToPowerClip((object)rec, 0);
            }

            Cdr.Doc.ClearSelection();
            rec.Selected = true;
        }
        Painel.Status(conteudo.Count + (conteudo.Count == 1 ? " objeto adicionado" : " objetos adicionados") + " ao PowerClip.", Estilos.Verde);
    }

    // ---------------------------------------------------------------- Limpar

    // Apaga, dentro do PowerClip, os objetos que ficam inteiramente fora da PEÇA;
    // o resto da arte continua dentro.
    public static void Limpar()
    {
        // 1. só as peças com PowerClip que tenham conteúdo
        var ativos = Cdr.Selecao().Where(s => { try { return ((dynamic)s).PowerClip != null && (int)((dynamic)s).PowerClip.Shapes.Count > 0; } catch { return false; } }).ToList();
        // Only shapes whose PowerClip holds at least one shape remain, and any shape that throws
        // on access is dropped from the list.
        if (ativos.Count == 0)
            throw new AvisoException("Selecione uma peça com PowerClip.");

        int tirados = 0;

        // 1A. há arte de fora da peça para apagar?
        using (new Cdr.Mm())
        using (new Cdr.Desfazer("BriveVo: limpar PowerClip"))
        {
            foreach (var p in ativos)
            {
                double px, py, pw, ph;
                PowerClip.Caixa(p, out px, out py, out pw, out ph);

                // Contents are copied to a list before any Delete call, so the loop walks a fixed
                // snapshot.
                var internos = new List<object>();
                foreach (var s in (System.Collections.IEnumerable)((dynamic)p).PowerClip.Shapes) internos.Add((object)s);

                foreach (var o in internos)
                {
                    double ox, oy, ow, oh;
                    // A shape is deleted only if its box misses the container's box on some axis,
                    // and touching edges count as inside. With the container at x 0–100, a shape
                    // starting at 100.5 is deleted and one starting at 100 is kept. Failed deletes
                    // are skipped and not counted.
                    PowerClip.Caixa(o, out ox, out oy, out ow, out oh);
                    // o que não encosta na peça
                    if (ox > px + pw || ox + ow < px || oy > py + ph || oy + oh < py) // está fora da peça
                    {
                        try { ((dynamic)o).Delete(); tirados++; } catch { }
                    }
                }
            }
        }
        // The emptying step below runs only when the outside pass removed nothing.
        if (tirados > 0) { Painel.Status(tirados + (tirados == 1 ? " objeto escondido apagado" : " objetos escondidos apagados") + " do PowerClip.", Estilos.Verde); return; }

        // 1B. não há nada fora — então o alvo é a ARTE de dentro do PowerClip (apagar)
        if (!Dialogo.Confirmar("Limpar PowerClip", "Não há nada escondido fora da peça. Esvaziar o PowerClip (apagar a arte de dentro)?", "Esvaziar", "pc_limpar"))
            return;

        int apagados = 0;
        using (new Cdr.Desfazer("BriveVo: esvaziar PowerClip"))
        {
            foreach (var p in ativos)
            {
                var apagar = new List<object>();
                // In this step every content shape is deleted, whatever its position.
                foreach (var s in (System.Collections.IEnumerable)((dynamic)p).PowerClip.Shapes) apagar.Add((object)s);
                foreach (var o in apagar) { try { ((dynamic)o).Delete(); apagados++; } catch { } }
            }
        }
        Painel.Status("PowerClip esvaziado (" + apagados + (apagados == 1 ? " objeto)." : " objetos)."), Estilos.Verde);
    }

    // ---------------------------------------------------------------- Separar

    public static void Separar()
    {
        var alvos = Cdr.Selecao().Where(s => { try { return ((dynamic)s).PowerClip != null && (int)((dynamic)s).PowerClip.Shapes.Count > 0; } catch { return false; } }).ToList();
        if (alvos.Count == 0) throw new AvisoException("Selecione uma peça com PowerClip.");

        dynamic app = Painel.Corel.App;
        dynamic tudo = app.CreateShapeRange();
        int total = 0;
        using (new Cdr.Desfazer("BriveVo: separar PowerClip"))
        {
            foreach (var s in alvos)
            {
                try
                {
                    // A container whose extraction throws is logged and skipped, so total counts
                    // only the shapes actually extracted.
                    dynamic ex = ((dynamic)s).PowerClip.ExtractShapes();
                    tudo.AddRange(ex);
                    total += (int)ex.Count;
                }
                catch (Exception e) { Log.Info("separar powerclip: " + e.Message); }
            }
        }
        // Errors while selecting the extracted shapes are ignored, so the status message still
        // appears.
        try { Cdr.Doc.ClearSelection(); Cdr.Doc.AddToSelection(tudo); } catch { }
        Painel.Status(total + (total == 1 ? " objeto separado" : " objetos separados") + " do PowerClip.", Estilos.Verde);
    }
}
}
