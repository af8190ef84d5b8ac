/*
 * A placeholder tool that shows its given name as the title and a centred card with an icon chosen
 * by the key, a coming-soon badge and a notice. It attaches no behaviour.
 */
namespace BriveVo
{

    sealed class EmBreve : Ferramenta
    {
        readonly string nome;
        readonly string chave;

        public EmBreve(string n, string c)
        {
            nome = n;
            chave = c;
        }

        public override string Titulo
        {
            get { return nome; }
        }

        protected override string Corpo
        {
            get
            {
                // The icon markup is spliced directly into the XAML string, so it must be a
                // well-formed fragment. Its size and colours are fixed here, and only the key
                // varies.
                return Xb.Cartao(@"
<StackPanel HorizontalAlignment='Center' Margin='0,10,0,10'>
  <Border Width='60' Height='60' CornerRadius='16' Background='{DynamicResource CorLaranjaFundo}' HorizontalAlignment='Center'>
    <Border HorizontalAlignment='Center' VerticalAlignment='Center'>"
                    + Icones.Xaml(chave, 32, Estilos.Laranja, Estilos.LaranjaFundo) + @"
    </Border>
  </Border>
  <Border Background='#3d342a' CornerRadius='8' Padding='10,2' HorizontalAlignment='Center' Margin='0,12,0,0'>
    <TextBlock Text='EM BREVE' FontFamily='{DynamicResource Titulo}' FontSize='10' FontWeight='SemiBold' Foreground='{DynamicResource CorLaranja}'/>
  </Border>
  <TextBlock Text='Esta ferramenta chega numa próxima atualização do BriveVo.' TextAlignment='Center' Foreground='{DynamicResource CorSuave}' FontSize='12.5' Margin='0,14,0,0' MaxWidth='240'/>
</StackPanel>", null, "16", "0");
            }
        }

        /// <summary>
        /// Left empty because the card has no interactive elements to connect.
        /// </summary>
        protected override void Ligar()
        {
        }
    }
}
