using System;

namespace BriveVo
{
    internal static partial class Cdr
    {
        /// <summary>
        /// Indica se a forma tem contorno fechado. Retângulo, elipse e polígono são sempre
        /// fechados; em curvas consulta Curve.Closed. Demais tipos (ou falha de leitura) = false.
        /// </summary>
        public static bool Fechada(object s)
        {
            try
            {
                dynamic forma = s;
                switch ((int)forma.Type)
                {
                    case 1:
                    case 2:
                    case 4:
                        return true;
                    case 3:
                        return forma.Curve.Closed;
                }
            }
            catch { }
            // Unknown types and failed automation reads both land here, so callers cannot tell
            // them apart.
            return false;
        }

        /// <summary>
        /// Converte a cor para RGB e devolve no formato #RRGGBB; em caso de falha, cinza médio.
        /// </summary>
        public static string Hex(object c)
        {
            try
            {
                // The colour is copied into a new RGB colour before conversion, so the colour
                // passed in is never converted by this method.
                dynamic cor = App.CreateRGBColor(0, 0, 0);
                cor.CopyAssign(c);
                cor.ConvertToRGB();
                // X2 pads each channel to two uppercase hex digits, so red 255, green 10 and blue
                // 0 give "#FF0A00".
                return "#" + cor.RGBRed.ToString("X2") + cor.RGBGreen.ToString("X2") + cor.RGBBlue.ToString("X2");
            }
            catch
            {
                return "#808080";
            }
        }

        /// <summary>
        /// Para cores CMYK devolve "C,M,Y,K"; para os demais modelos de cor, null.
        /// </summary>
        public static string Cmyk(object c)
        {
            try
            {
                dynamic cor = c;
                if ((int)cor.Type != 2)
                    return null;
                // Values are cast to int and joined in C,M,Y,K order, such as "0,100,100,0".
                return ((int)cor.CMYKCyan).ToString() + ","
                    + ((int)cor.CMYKMagenta).ToString() + ","
                    + ((int)cor.CMYKYellow).ToString() + ","
                    + ((int)cor.CMYKBlack).ToString();
            }
            catch
            {
                return null;
            }
        }
    }
}
