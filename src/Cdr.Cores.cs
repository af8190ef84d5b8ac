/*
 * Parses hex strings into host RGB colors, opens the host color picker from a starting color,
 * reads color names and copies colors; App must be set before the methods that create colors.
 */
using System;
using System.Globalization;

namespace BriveVo
{
	internal static partial class Cdr
	{
		public static dynamic App;

		public static dynamic DeHex(string hex)
		{
			// A leading "#" is optional, so "#FF8000" gives 255, 128, 0; null gives null, and
			// non-hex digits throw.
			hex = (hex ?? "").Trim().TrimStart(new char[]
			{
				'#'
			});
			dynamic result;
			if (hex.Length != 6)
			{
				result = null;
			}
			else
			{
				result = App.CreateRGBColor(int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber), int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber), int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber));
			}
			return result;
		}

		public static dynamic Escolher(dynamic inicial)
		{
			dynamic cor = App.CreateRGBColor(255, 255, 255);
			if (inicial != null)
			{
				cor.CopyAssign(inicial);
			}
			bool confirmou;
			try
			{
				confirmou = cor.UserAssignEx(0);
			}
			catch
			{
				string antes = Hex(cor);
				cor.UserAssign(0);
				confirmou = Hex(cor) != antes;
			}
			return confirmou ? cor : null;
		}

		public static string Nome(dynamic c)
		{
			string result;
			try
			{
				result = Prop(c, "Name", false);
			}
			catch
			{
				result = "";
			}
			return result;
		}

		public static dynamic Copia(dynamic c)
		{
			dynamic copia = App.CreateRGBColor(0, 0, 0);
			copia.CopyAssign(c);
			return copia;
		}
	}
}
