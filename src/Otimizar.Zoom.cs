using System;

namespace BriveVo
{
    // Otimizar — zoom por roda do mouse (ancorado na posição do cursor) e
    // arrasto com o botão esquerdo para percorrer a imagem ampliada. Um clique
    // duplo restaura o zoom inicial.
    internal sealed partial class Otimizar : Ferramenta
    {
        void Zoom()
        {
            dynamic zona = El("zona");
            Evento(zona, "PreviewMouseWheel", new Action<object, dynamic>((o, e) => {
                // coordenada do cursor dentro do desenho (sem a aplicação do zoom)
                var ponto = e.GetPosition(El("desenho"));
                double mundoX = (double)ponto.X, mundoY = (double)ponto.Y;
                double cx = mundoX * zs + zx, cy = mundoY * zs + zy;
                double delta = (int)e.Delta > 0 ? 1.2 : 1.0 / 1.2;
                // Each notch scales by 1.2, clamped to 1x–25x.
                zs = Math.Max(1, Math.Min(25, zs * delta));
                zx = cx - mundoX * zs; zy = cy - mundoY * zs;
                // Ao voltar para o zoom total, limpa a translação para não
                // ficar um deslocamento residual.
                if (zs <= 1.0001) { zs = 1; zx = 0; zy = 0; }
                AplicarZoom();
                e.Handled = true;
            }));

            Evento(zona, "MouseLeftButtonDown", new Action<object, dynamic>((o, e) => {
                if ((int)e.ClickCount >= 2) { ZoomInicial(); e.Handled = true; return; }
                // At 1x there is nothing to pan.
                if (zs <= 1.0) return;
                var ponto = e.GetPosition(zona);
                arrastando = true; ax0 = (double)ponto.X; ay0 = (double)ponto.Y;
                // Pan is computed from the drag start, so moves do not accumulate rounding drift.
                zx0 = zx; zy0 = zy;
                try { zona.CaptureMouse(); } catch { }
            }));
            Evento(zona, "MouseMove", new Action<object, dynamic>((o, e) => {
                if (!arrastando) return;
                var ponto = e.GetPosition(zona);
                zx = zx0 + ((double)ponto.X - ax0);
                zy = zy0 + ((double)ponto.Y - ay0);
                AplicarZoom();
            }));
            Evento(zona, "MouseLeftButtonUp", new Action<object, dynamic>((o, e) => {
                if (arrastando) { arrastando = false; try { zona.ReleaseMouseCapture(); } catch { } }
            }));
        }
    }
}
