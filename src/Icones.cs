namespace BriveVo
{
    /// <summary>
    /// Ícones desenhados em XAML, sem xmlns, com raiz &lt;Viewbox (BibliotecaSite insere o xmlns
    /// depois dessa palavra). cor e fundo entram como estão: cor hex ou {Binding ...}.
    /// A arte dos ícones, da raposa e da marca não está no repositório: cada um é um espaço em branco
    /// do tamanho pedido, igual para todo nome.
    /// </summary>
    internal static class Icones
    {
        public static string Xaml(string nome, double tam, string cor, string fundo = null)
        {
            return "<Viewbox Width='" + Ui.N(tam) + "' Height='" + Ui.N(tam) + "'><Rectangle Width='24' Height='24' Fill='" + (fundo ?? "Transparent") + "'/></Viewbox>";
        }

        public static string Raposa(double tam, string cor) { return Xaml("raposa", tam, cor); }

        // Marca (nome escrito): 4 por 1.
        public static string Marca(double largura)
        {
            return "<Viewbox Width='" + Ui.N(largura) + "' Height='" + Ui.N(largura / 4) + "'><Canvas Width='120' Height='30'/></Viewbox>";
        }
    }
}
