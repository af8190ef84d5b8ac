/*
 * Converts the current CorelDRAW selection to curves through late-bound calls, then reports the
 * result in the panel status. Converter checks the connection and the selection, turns on the
 * application's Optimization flag if it was off, and runs Conv on every selected object inside one
 * Cdr.Desfazer scope. Conv recurses into groups and, through Clip, into PowerClip contents. Both
 * share one ref counter for texts while returning the number of converted shapes.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
    static class Curvas
    {
        /// <summary>
        /// Type codes compared with each shape's Type: Grupo triggers recursion, Curva, Bitmap,
        /// Guia and Ole are skipped, and Texto is also tallied separately.
        /// </summary>
        const int Curva = 3, Bitmap = 5, Texto = 6, Grupo = 7, Guia = 9, Ole = 12;

        public static void Converter()
        {
            if (!Painel.Corel.Ok) { Painel.Status("Abra o CorelDRAW com um documento.", Estilos.Vermelho, false); return; }
            List<object> objs;
            // A failing selection read is treated as empty, so the user sees the selection message
            // instead of an exception.
            try { objs = Cdr.Selecao(); } catch { objs = new List<object>(); }
            if (objs.Count == 0)
            {
                Painel.Status("Selecione no CorelDRAW o que vai virar curva.", Estilos.Vermelho, false);
                return;
            }

            int convertidos = 0, textos = 0;

            // Liga o "Otimizar Velocidade" enquanto converte e desliga no fim. Com ele ligado o CorelDRAW
            // não redesenha durante cada ConvertToCurves: só atualiza no fim. Se a versão não tiver
            // a propriedade, segue sem otimizar.
            dynamic app = Painel.Corel.App;
            // Only true when this method switched the flag on, so the finally block never turns
            // off an optimization that was already enabled.
            bool otimizado = false;
            try
            {
                if (!(bool)(dynamic)app.Optimization)
                {
                    app.Optimization = true;
                    otimizado = true;
                }
            }
            catch { }

            try
            {
                using (new Cdr.Desfazer("BriveVo: converter em curvas"))
                {
                    // Every conversion runs inside the same Cdr.Desfazer scope, which is disposed
                    // even if Conv throws.
                    foreach (var o in objs) convertidos += Conv(o, ref textos);
                }
            }
            catch (Exception ex)
            {
                Log.Erro("curvas", ex);
            }
            finally
            {
                // Volta o redesenho e força uma atualização única no fim.
                if (otimizado)
                {
                    try { app.Optimization = false; } catch { }
                    try { app.ActiveWindow.Refresh(); } catch { }
                }
            }

            if (convertidos == 0)
            {
                Painel.Status("A seleção já está toda em curvas.", Estilos.Verde, false);
            }
            else
            {
                // With convertidos 3 and textos 1 this yields "3 objetos convertidos em curvas (1
                // texto).".
                Painel.Status(convertidos + (convertidos == 1 ? " objeto convertido" : " objetos convertidos")
                    + " em curvas" + (textos > 0 ? " (" + textos + (textos == 1 ? " texto)" : " textos)") : "") + ".",
                    Estilos.Verde, false);
            }
        }

        // Converte um objeto (recursivo nos grupos). Retorna quantos converteram.
        static int Conv(object s, ref int textos)
        {
            int n = 0;
            int tipo;
            // Objects whose Type cannot be read count as zero and are left untouched.
            try { tipo = (int)((dynamic)s).Type; }
            catch { return 0; }

            if (tipo == Grupo)
            {
                var lst = new List<object>();
                // Children are copied to a list first, so the loop does not walk the live Shapes
                // collection while its members are converted.
                foreach (dynamic sh in ((dynamic)s).Shapes) lst.Add(sh);
                foreach (var sh in lst) n += Conv(sh, ref textos);
                // The group shape itself is never converted, only its children and any PowerClip
                // content on it.
                return n + Clip(s, ref textos);
            }

            // Clip runs before the type check, so PowerClip contents are converted even inside
            // skipped types.
            n += Clip(s, ref textos);

            if (tipo == Curva || tipo == Bitmap || tipo == Guia || tipo == Ole) return n;

            try
            {
                dynamic d = s;
                d.ConvertToCurves();
                n++;
                if (tipo == Texto) textos++;
            }
            catch (Exception ex)
            {
                // A failed conversion is logged and not counted; processing continues with the
                // next shape.
                Log.Info("curvas: tipo " + tipo + " não converteu: " + ex.Message);
            }
            return n;
        }

        // Converte o que estiver dentro de um recorte (PowerClip) no objeto.
        static int Clip(object s, ref int textos)
        {
            int n = 0;
            try
            {
                dynamic clip = ((dynamic)s).PowerClip;
                // A missing clip returns zero; any error while reading it is swallowed, keeping
                // what was counted so far.
                if (clip == null) return 0;
                var lst = new List<object>();
                foreach (dynamic sh in clip.Shapes) lst.Add(sh);
                foreach (var sh in lst) n += Conv(sh, ref textos);
            }
            catch { }
            return n;
        }
    }
}
