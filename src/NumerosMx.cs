/*
 * Builds the "Números MX" tool. Its panel body shows only a short note and a button for opening a
 * window. JanelaXaml assembles that window's layout as one XAML string: a status bar, a left
 * column of controls, and a right column with the preview and digit grid. Controls inside the
 * string carry Name attributes so they can be found after the markup is loaded.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace BriveVo
{
    internal sealed partial class NumerosMx : Ferramenta
    {
        private const string ColecaoInicial = "Racing";
        private const string Cinza = "#9D9D9C";
        private const string CinzaCmyk = "0,0,0,50";

        /// <summary>
        /// These fields are declared dynamic, so member calls on them are bound at run time and not
        /// checked by the compiler.
        /// </summary>
        private dynamic janela, conteudo;
        private int ultimoId;
        private bool ligado;

        public override string Titulo { get { return "Números MX"; } }
        protected override string Corpo
        {
            get
            {
                // The panel body holds only the explanatory text and the btJanela button. The
                // larger controls live in the layout that JanelaXaml builds.
                return Xb.Cartao("<StackPanel><TextBlock Text='O Number MX abre numa janela, com os números grandes.' FontSize='12.5' FontWeight='Medium' TextWrapping='Wrap'/>"
                    + Xb.Linha(12, Xb.Bt("btJanela", "Abrir janela", "pri", "numeros_mx", null, true)) + "</StackPanel>", null, "14", "0");
            }
        }

        /// <summary>
        /// Builds the markup as plain text, so any mistake in it only shows up when the string is
        /// parsed. The empty named ContentControls (colecoes, chipsSub, listaCores, previa,
        /// gradeDig) have no content in the markup itself.
        /// </summary>
        private string JanelaXaml()
        {
            var x = new System.Text.StringBuilder();
            // The root declares the default and x namespaces so a XAML parser can resolve the
            // elements. Brushes use DynamicResource, so they are looked up at run time in whatever
            // resources are in scope.
            x.Append("<DockPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Tag='BriveVo' Background='{DynamicResource CorFundo}'>");
            // The docked status bar is appended before the Grid because DockPanel lets its last
            // child fill the remaining space by default. In that order the Grid takes everything
            // above the bar.
            x.Append("<Border DockPanel.Dock='Bottom' Background='{DynamicResource CorEscuro}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='0,1,0,0' Padding='18,9'><StackPanel Orientation='Horizontal'><Ellipse Name='ptStatus' Width='7' Height='7' Fill='" + Estilos.Apagado + "' VerticalAlignment='Center'/><TextBlock Name='txStatus' Margin='9,0,0,0' FontSize='12.5' Foreground='{DynamicResource CorSuave}' VerticalAlignment='Center' TextTrimming='CharacterEllipsis'/></StackPanel></Border>");
            // There are three columns: a fixed 300-unit control column, an 18-unit gap, and a star
            // column that takes the rest.
            x.Append("<Grid Margin='18'><Grid.ColumnDefinitions><ColumnDefinition Width='300'/><ColumnDefinition Width='18'/><ColumnDefinition/></Grid.ColumnDefinitions>");
            // pnCores starts collapsed, so the colour controls stay hidden until its Visibility is
            // changed.
            x.Append("<ScrollViewer VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled'><StackPanel Margin='0,0,6,0'><TextBlock Text='COLEÇÕES' Style='{DynamicResource Rotulo}' Margin='0,0,0,6'/><ContentControl Name='colecoes' Focusable='False' Margin='0,0,0,8'/><TextBlock Name='rtEstilo' Text='ESTILO' Style='{DynamicResource Rotulo}' Margin='0,4,0,6'/><ContentControl Name='chipsSub' Focusable='False' Margin='0,0,0,8'/>" + Xb.Um(Xb.Rot("Número", null), Xb.Campo("tbNum", "237", null), 8) +
                "<StackPanel Name='pnCores' Visibility='Collapsed'><Grid Margin='0,12,0,10'><Grid.ColumnDefinitions><ColumnDefinition Width='Auto'/><ColumnDefinition/></Grid.ColumnDefinitions><TextBlock Text='TROCAR CORES' Style='{DynamicResource TituloSecao}'/><Border Grid.Column='1' Height='1' Background='{DynamicResource CorLinha}' VerticalAlignment='Center' Margin='10,1,0,0'/></Grid><ContentControl Name='listaCores' Focusable='False'/><TextBlock Style='{DynamicResource Dica}' TextWrapping='Wrap' Margin='0,0,0,4' Text='Troca no número selecionado no CorelDRAW. Para guardar as cores novas, use SALVAR ESTILO.'/></StackPanel>" +
                Xb.Linha(14, Xb.Bt("btInserir", "Inserir número", "pri", "mais", null, true)) + Xb.Linha(
                    Xb.Bt("btAtualizar", "Atualizar último", "sec", "atualizar", "Refaz o último número inserido com o número e as cores atuais", true),
                    Xb.Bt("btNovo", "Salvar estilo", "sec", "salvar", "Guardar os dígitos 0 a 9 selecionados no CorelDRAW como um estilo", true))
                + "</StackPanel></ScrollViewer>");
            // Grid.Column='2' places the preview past the gap column. The preview box has a fixed
            // height of 190 with 20 padding on every side.
            x.Append("<Border Grid.Column='2' Background='{DynamicResource CorCampo}' BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='12'><ScrollViewer VerticalScrollBarVisibility='Auto' HorizontalScrollBarVisibility='Disabled' Padding='14'><StackPanel><TextBlock Text='PRÉVIA' Style='{DynamicResource Rotulo}' Margin='0,0,0,8'/><Border Height='190' CornerRadius='10' Background='#242220' Padding='20' Margin='0,0,0,16'><ContentControl Name='previa' Focusable='False' HorizontalAlignment='Center' VerticalAlignment='Center'/></Border><TextBlock Text='DÍGITOS' Style='{DynamicResource Rotulo}' Margin='0,0,0,8'/><ContentControl Name='gradeDig' Focusable='False' MinHeight='60'/><TextBlock Name='txEstilo' Style='{DynamicResource Dica}' Margin='0,8,0,0' TextWrapping='Wrap'/></StackPanel></ScrollViewer></Border>");
            x.Append("</Grid></DockPanel>");
            return x.ToString();
        }
    }
}
