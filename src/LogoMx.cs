/*
 * Holds the Logo MX tool's logo classification, grey recolouring and window layout. A logo counts
 * as coloured when its file name ends in a "cor" suffix, and Mono caches the inverse answer per
 * path. NomeVisivel strips that suffix for display. PintarCinza recolours the shapes gathered by
 * Cdr.Folhas to a 50% black CMYK grey. JanelaXaml returns the window as a XAML string whose named
 * elements mark the status bar, filters and logo grid.
 */
using System; using System.Collections.Generic; using System.IO; using System.Text; using System.Text.RegularExpressions;

namespace BriveVo
{
    internal sealed partial class LogoMx : Ferramenta
    {
        private dynamic janela;
        private dynamic conteudo;
        private List<string> recentes;
        private bool limpandoBusca;

        /// <summary>
        /// The answer is stored in monoCache under the full path, so each path is classified only
        /// once. For example, "Brasao_cor.svg" yields the name "Brasao_cor", which is coloured, so
        /// the result is false.
        /// </summary>
        private bool Mono(string arq)
        {
            bool mono;
            if (monoCache.TryGetValue(arq, out mono))
            {
                return mono;
            }
            mono = !Colorido(Path.GetFileNameWithoutExtension(arq));
            monoCache[arq] = mono;
            return mono;
        }

        private static bool Colorido(string nome)
        {
            // The first pattern is case-insensitive and needs "cor" at the start or after a space,
            // underscore, hyphen or dot. The second is case-sensitive and matches camel case such
            // as "LogoCor". So "Decor" is not coloured, but "Logo Cor" and "cor" are.
            nome = (nome ?? "").TrimEnd();
            return Regex.IsMatch(nome, "(^|[\\s_\\-.])cor$", RegexOptions.IgnoreCase) || Regex.IsMatch(nome, "[a-z0-9]Cor$");
        }

        private static string NomeVisivel(string nome)
        {
            if (!Colorido(nome))
            {
                return nome;
            }
            // The suffix and any separators before it are removed, so "Logo - cor" becomes "Logo".
            // When nothing remains, as with "cor", the original name is kept.
            string limpo = Regex.Replace(nome.TrimEnd(), "[\\s_\\-.]*cor$", "", RegexOptions.IgnoreCase).TrimEnd();
            return limpo.Length > 0 ? limpo : nome;
        }

        private static void PintarCinza(dynamic g)
        {
            dynamic cinza = Cdr.App.CreateCMYKColor(0, 0, 0, 50);
            List<object> folhas = new List<object>();
            Cdr.Folhas(g, folhas);
            // Fill and outline each have their own try, so a shape whose fill throws still gets
            // its outline recoloured. Fills are painted unless their type is 0, and outlines only
            // when their type is 1.
            foreach (dynamic d in folhas)
            {
                try
                {
                    if ((int)d.Fill.Type != 0)
                    {
                        d.Fill.ApplyUniformFill(cinza);
                    }
                }
                catch
                {
                }
                try
                {
                    if ((int)d.Outline.Type == 1)
                    {
                        d.Outline.Color.CopyAssign(cinza);
                    }
                }
                catch
                {
                }
            }
        }

        private string ArqRecentes
        {
            get { return Path.Combine(Pastas.Dados, "logos_recentes.txt"); }
        }

        public override string Titulo
        {
            get { return "Logo MX"; }
        }

        protected override string Corpo
        {
            get
            {
                // The tool's card shows only a short note and a button for opening the separate
                // window.
                return Xb.Cartao("<StackPanel><TextBlock Text='O Logo MX abre numa janela, com os logos grandes.' FontSize='12.5' FontWeight='Medium' TextWrapping='Wrap'/>"
                    + Xb.Linha(12d, new string[] { Xb.Bt("btJanela", "Abrir janela", "pri", "logo_mx", null, true) })
                    + "</StackPanel>", null, "14", "0");
            }
        }

        private string JanelaXaml()
        {
            StringBuilder sb = new StringBuilder("<DockPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Tag='BriveVo' Background='{DynamicResource CorFundo}'>");
            // The status bar is added before the Grid and docked to the bottom. The Grid, as the
            // last child, then fills the remaining space.
            sb.Append("<Border DockPanel.Dock='Bottom' Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='0,1,0,0' Padding='18,9'><StackPanel Orientation='Horizontal'>"
                + "<Ellipse Name='ptStatus' Width='7' Height='7' Fill='" + Estilos.Apagado + "' VerticalAlignment='Center'/>"
                + "<TextBlock Name='txStatus' Margin='9,0,0,0' FontSize='12.5' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center' TextTrimming='CharacterEllipsis'/></StackPanel></Border>");
            // The first column is a fixed 300-wide side panel and the second an 18-wide gap. The
            // third column takes the rest for the logo grid.
            sb.Append("<Grid Margin='18'><Grid.ColumnDefinitions><ColumnDefinition Width='300'/><ColumnDefinition Width='18'/><ColumnDefinition/></Grid.ColumnDefinitions>");
            sb.Append("<ScrollViewer VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled'><StackPanel Margin='0,0,6,0'>"
                + Xb.Busca("tbBusca", "Buscar logo…")
                + "<TextBlock Name='txInfo' Style='{DynamicResource Dica}' Margin='2,0,0,10' TextWrapping='Wrap'/>"
                + "<TextBlock Text='COLEÇÕES' Style='{DynamicResource Rotulo}' Margin='0,4,0,6'/><ContentControl Name='chips' Focusable='False' Margin='0,0,0,8'/>"
                + "<TextBlock Text='LETRA' Style='{DynamicResource Rotulo}' Margin='0,4,0,6'/><ContentControl Name='az' Focusable='False' Margin='0,0,0,8'/>"
                + "<TextBlock Text='ESTILO' Style='{DynamicResource Rotulo}' Margin='0,4,0,6'/><ContentControl Name='corsel' Focusable='False' Margin='0,0,0,10'/>"
                + "<TextBlock Name='txSel' Style='{DynamicResource Dica}' Margin='0,16,0,0' TextWrapping='Wrap' Text='Clique num logo para escolher; clique duplo insere no CorelDRAW.'/>"
                + Xb.Linha(12d, new string[] { Xb.Bt("btInserir", "Inserir no CorelDRAW", "pri", "importar", null, true) })
                + Xb.Linha(new string[]
                {
                    Xb.Bt("btDaSelecao", "Salvar logo", "sec", "enviar_selecao", "Guardar o logo selecionado no CorelDRAW para usar em próximos projetos", true),
                    Xb.Bt("btColecao", "Coleção", "sec", "pasta_nova", "Criar uma coleção sua", true)
                })
                + "</StackPanel></ScrollViewer>");
            // The grade ContentControl starts empty with a minimum height of 90, so the bordered
            // area stays visible before any content is set.
            sb.Append("<Border Grid.Column='2' Background='{DynamicResource CorCampo}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='12'><ScrollViewer VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled' Padding='14'><ContentControl Name='grade' Focusable='False' MinHeight='90'/></ScrollViewer></Border>");
            sb.Append("</Grid></DockPanel>");
            return sb.ToString();
        }
    }
}
