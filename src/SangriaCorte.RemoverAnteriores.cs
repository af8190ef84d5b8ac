/*
 * Deletes shapes named as a cut or bleed outline that are centred on the given piece and roughly
 * its size. It looks in the piece's layer and, if present, its parent group, collects every match
 * first and then deletes them, skipping any shape that fails.
 */
using System;
using System.Collections.Generic;

namespace BriveVo
{
	internal sealed partial class SangriaCorte : Ferramenta
	{
		private static void RemoverAnteriores(dynamic peca, double sang)
		{
			try
			{
				double centroX = peca.CenterX;
				double centroY = peca.CenterY;
				double largura = peca.SizeWidth;
				double altura = peca.SizeHeight;
				string id = Id(peca);
				// The centre tolerance is at least 1; for example, bleed 3 gives 4.
				double tolerancia = Math.Max(1.0, sang + 1.0);
				List<object> remover = new List<object>();
				List<object> colecoes = new List<object>();
				try
				{
					colecoes.Add(peca.Layer.Shapes);
				}
				catch
				{
				}
				try
				{
					if (peca.ParentGroup != null)
					{
						colecoes.Add(peca.ParentGroup.Shapes);
					}
				}
				catch
				{
				}
				foreach (dynamic colecao in colecoes)
				{
					foreach (dynamic forma in colecao)
					{
						try
						{
							string nome = forma.Name;
							if (nome != SangriaCorte.NomeCorte && nome != SangriaCorte.NomeSangria)
							{
								continue;
							}
							// Skips the piece itself when its id is known.
							if (id != null && Id(forma) == id)
							{
								continue;
							}
							if (Math.Abs((double)forma.CenterX - centroX) > tolerancia)
							{
								continue;
							}
							if (Math.Abs((double)forma.CenterY - centroY) > tolerancia)
							{
								continue;
							}
							double larguraForma = forma.SizeWidth;
							double alturaForma = forma.SizeHeight;
							// Size window: a 100-wide piece with bleed 3 accepts widths from 79 to
							// 108.
							if (larguraForma > largura + 2.0 * sang + 2.0 || alturaForma > altura + 2.0 * sang + 2.0)
							{
								continue;
							}
							if (larguraForma < largura * 0.8 - 1.0 || alturaForma < altura * 0.8 - 1.0)
							{
								continue;
							}
							remover.Add(forma);
						}
						catch
						{
						}
					}
				}
				// Deleting after the scan leaves the collections unchanged while they are
				// enumerated.
				foreach (dynamic forma in remover)
				{
					try
					{
						forma.Delete();
					}
					catch
					{
					}
				}
			}
			catch (Exception ex)
			{
				Log.Erro("remover anteriores", ex);
			}
		}
	}
}
