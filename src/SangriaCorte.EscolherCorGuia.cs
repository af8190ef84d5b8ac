/*
 * Picks a guide colour, starting from the stored one or the guidelines colour, then stores it and
 * shows it on the button and label.
 */
namespace BriveVo;

internal sealed partial class SangriaCorte : Ferramenta
{
    private void EscolherCorGuia()
    {
        Cdr.ExigirDoc();
        dynamic atual = Cdr.Escolher(corGuia ?? CorGuidelines());
        // A null choice leaves the stored colour and both controls unchanged.
        if (atual == null) return;
        corGuia = atual;
        El("btCorGuia").Background = Ui.Pincel(Cdr.Hex(atual));
        dynamic nome = Cdr.Nome(atual);
        // An empty or null name falls back to the hex text.
        El("txGuia").Text = string.IsNullOrEmpty(nome) ? Cdr.Hex(atual) : nome;
    }
}
