using System;

namespace BriveVo
{
    /// <summary>
    /// Corte da sangria: duplica a peça, extrai o conteúdo do PowerClip da cópia e
    /// aplica esse conteúdo como PowerClip na sangria. Tenta as duas formas de chamar
    /// AddToPowerClip (com e sem o segundo argumento) e confere se a sangria ficou
    /// com conteúdo no PowerClip.
    /// </summary>
    internal sealed partial class SangriaCorte : Ferramenta
    {
        /// <summary>
        /// Returns false on any failure instead of throwing.
        /// </summary>
        private static bool ArteNaSangria(dynamic peca, dynamic sangria)
        {
            dynamic clone = null;
            try
            {
                clone = peca.Duplicate(0, 0);
                if (!Cdr.TemPC(clone)) { clone.Delete(); return false; }
                dynamic conteudo = clone.PowerClip.ExtractShapes();
                try { clone.Delete(); } catch { }   // o recipiente duplicado não serve mais
                // Cleared so the outer catch won't delete it again.
                clone = null;
                if (conteudo == null || (int)conteudo.Count == 0) return false;
                try
                {
                    // If the two-argument call throws, the one-argument form is tried; its failure
                    // goes to the outer catch and is logged.
                    conteudo.AddToPowerClip(sangria, 0);
                }
                catch
                {
                    conteudo.AddToPowerClip(sangria);
                }
                try
                {
                    // An exception while checking also counts as failure, unlogged.
                    if (!Cdr.TemPC(sangria) || (int)sangria.PowerClip.Shapes.Count == 0) return false;
                }
                catch
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Erro("arte na sangria", ex);
                try { if (clone != null) clone.Delete(); } catch { }
                return false;
            }
        }
    }
}
