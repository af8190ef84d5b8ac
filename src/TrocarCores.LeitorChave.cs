/*
 * Builds a text key for a color object read through late binding, so colors with the same type
 * code and component values give the same string. It returns null when the type code is not
 * handled or when any member access throws.
 */
using System;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Windows.Forms;

namespace BriveVo
{
    sealed partial class TrocarCores : Ferramenta
    {
        sealed partial class Leitor
        {

            static string Chave(object src)
            {
                try
                {
                    dynamic x = src;
                    int tipo = (int)x.Type;
                    switch (tipo)
                    {
                        case 1:
                        case 14:
                        case 22:
                        case 25:
                            string tint = "";
                            // Reading Tint may throw, so it is caught separately and the key keeps
                            // an empty tint rather than becoming null.
                            try { tint = (string)("" + x.Tint); } catch { }
                            return (string)("s" + tipo.ToString() + "|" + Cdr.Nome(x) + "|" + tint);
                        case 2: return (string)("k" + x.CMYKCyan + "," + x.CMYKMagenta + "," + x.CMYKYellow + "," + x.CMYKBlack);
                        case 5: return (string)("r" + x.RGBRed + "," + x.RGBGreen + "," + x.RGBBlue);
                        case 9: return (string)("g" + x.Gray);
                        default: break;
                    }
                }
                catch { }
                return null;
            }
        }
    }
}
