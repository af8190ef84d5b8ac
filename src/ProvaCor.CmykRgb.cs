/*
 * Builds text labels for a color's CMYK and RGB channels, passing each channel value through I.
 */
using System.Windows;

namespace BriveVo
{
    sealed partial class ProvaCor : Ferramenta
    {
        private static string Cmyk(dynamic c) => $"C{I(c.CMYKCyan)} M{I(c.CMYKMagenta)} Y{I(c.CMYKYellow)} K{I(c.CMYKBlack)}";
        private static string Rgb(dynamic c) {
            int r = I(c.RGBRed), g = I(c.RGBGreen), b = I(c.RGBBlue);
            // X2 pads each channel to two uppercase hex digits, so 255, 0, 10 gives #FF000A.
            return $"R{r} G{g} B{b}  #{r:X2}{g:X2}{b:X2}";
        }
    }
}
