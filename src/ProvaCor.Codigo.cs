/*
 * Turns a color object into a short text code for a chosen color model, falling back to an
 * approximate CMYK code, and to an empty string when that also fails.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Encoder = System.Drawing.Imaging.Encoder;
using Path = System.IO.Path;

namespace BriveVo
{
	internal sealed partial class ProvaCor : Ferramenta
	{
		private static string Codigo(dynamic c, string tipo)
		{
			try
			{
				if (tipo == OrdemTipos[0])
				{
					if ((int)c.Type == 4)
					{
						return "C" + I(c.CMYCyan) + " M" + I(c.CMYMagenta) + " Y" + I(c.CMYYellow);
					}
					return Cmyk(c);
				}
				if (tipo == OrdemTipos[1])
				{
					return Rgb(c);
				}
				if (tipo == OrdemTipos[3])
				{
					// Gray runs from 0 to 255 and K is its inverse percentage, so Gray 255 gives
					// K0 and Gray 0 gives K100.
					return "Cinza " + I(c.Gray) + " (K" + (100 - (int)Math.Round(I(c.Gray) / 2.55)) + ")";
				}
				if (tipo == OrdemTipos[4])
				{
					return (int)c.Type != 7
						? "H" + I(c.HSBHue) + " S" + I(c.HSBSaturation) + " B" + I(c.HSBBrightness)
						: "H" + I(c.HLSHue) + " L" + I(c.HLSLightness) + " S" + I(c.HLSSaturation);
				}
				if (tipo == OrdemTipos[5])
				{
					return "L" + I(c.LabLuminance) + " a" + I(c.LabComponentA) + " b" + I(c.LabComponentB);
				}
			}
			catch
			{
			}
			// Reached when tipo matches none of the checked entries or a property read threw, so
			// the result is marked approximate with "≈ ".
			try
			{
				dynamic cdr = Cdr.Copia(c);
				cdr.ConvertToCMYK();
				return "≈ " + Cmyk(cdr);
			}
			catch
			{
			}
			return "";
		}
	}
}
