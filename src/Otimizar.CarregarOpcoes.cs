/*
 * Loads saved settings into the window's controls, then paints the background and corner buttons
 * from the fundo, corFundo and cantos fields. CarregarOpcoes first rewrites some stored defaults,
 * then reads each setting under an "otm_" key. It ends by calling MarcarFundo and MarcarCantos so
 * the buttons match the fields it has just set.
 */
using System;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using TbBox = System.Windows.Controls.TextBox;
using CbBox = System.Windows.Controls.CheckBox;
using RadioButton = System.Windows.Controls.RadioButton;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        private void MarcarFundo()
        {
            // A background cannot stay selected without a colour, so fundo is cleared first and
            // the checkbox and tag below agree with it.
            if (fundo && corFundo == null) fundo = false;
            El("ckFundo").IsChecked = fundo;
            El("btFundo").Background = corFundo != null ? Ui.Pincel(Cdr.Hex(corFundo)) : Ui.Pincel("#ffffff");
            El("btFundo").Tag = fundo ? "sel" : null;
        }

        private void MarcarCantos()
        {
            // Exactly one button gets the "sel" tag and the two backgrounds swap, so cantos true
            // marks btRedondo and false marks btReto.
            El("btReto").Tag = cantos ? null : "sel";
            El("btRedondo").Tag = cantos ? "sel" : null;
            El("btReto").Background = Ui.Pincel(cantos ? Estilos.Cartao : Estilos.LaranjaFundo);
            El("btRedondo").Background = Ui.Pincel(cantos ? Estilos.LaranjaFundo : Estilos.Cartao);
        }

        private void CarregarOpcoes()
        {
            // While the stored marker is not "3", six settings are overwritten with defaults and
            // the marker is written, so this runs only once.
            if (Config.Ler("otm_padrao", "") != "3")
            {
                Config.Gravar("otm_sp", "0,02");
                Config.Gravar("otm_mg", "1");
                Config.Gravar("otm_giro", "3");
                Config.Gravar("otm_esforco", "1");
                Config.Gravar("otm_ckSangria", "0");
                Config.Gravar("otm_ckConferir", "1");
                Config.Gravar("otm_padrao", "3");
            }

            Func<string, string, string> ler = (k, p) => Config.Ler("otm_" + k, p);
            El("tbW").Text = ler("w", "84");
            El("tbH").Text = ler("h", "35");
            El("tbSp").Text = ler("sp", "0,02");
            El("tbMg").Text = ler("mg", "1");
            El("cbGiro").SelectedIndex = (int)Ui.Num(ler("giro", "3"), 3);
            string esforco = ler("esforco", "1");
            // Stored "0" selects rbRapido, "2" selects rbMax, and any other value, including the
            // default "1", selects rbEquil.
            El(esforco == "0" ? "rbRapido" : esforco == "2" ? "rbMax" : "rbEquil").IsChecked = true;
            foreach (string n in new[] { "ckSangria", "ckConferir", "ckSep", "ckMarcas", "ckCorteCart" })
                El(n).IsChecked = ler(n, n == "ckSangria" ? "0" : "1") == "1";
            SobreporSangria();
            // fundo is never read from settings, so each load starts with the background
            // unselected.
            fundo = false;
            cantos = ler("cantos", "1") == "1";
            MarcarFundo();
            MarcarCantos();
        }
    }
}
