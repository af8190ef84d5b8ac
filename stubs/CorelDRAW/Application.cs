// Application — SUBSTITUTO do objeto Application do CorelDRAW para o hospedeiro de exemplo
// (examples/Hospedeiro), NÃO o CorelDRAW. Responde como um CorelDRAW aberto sem documento,
// só com os membros que o início do BriveVo lê por dynamic: versão (CorelHost, cabeçalho),
// documentos e seleção (Cdr.TemDoc, amostragem da seleção), janela principal (dono das
// janelas do add-in) e barras de comando (BarraLateral.GarantirVisivel).
// Tudo público: o add-in chega aqui pelo binder do C# em tempo de execução.
using System.Collections.Generic;

namespace CorelDRAW.Stub
{
    public class Application
    {
        public int VersionMajor { get { return 25; } }
        public int VersionMinor { get { return 0; } }
        public Documents Documents { get; } = new Documents();
        // Sem documento aberto.
        public object ActiveDocument { get { return null; } }
        public ShapeRange ActiveSelectionRange { get; } = new ShapeRange();
        public AppWindow AppWindow { get; } = new AppWindow();
        public CommandBars CommandBars { get; } = new CommandBars();
    }

    public class Documents
    {
        public int Count { get { return 0; } }
    }

    public class ShapeRange
    {
        public int Count { get { return 0; } }
    }

    public class AppWindow
    {
        // HWND da janela principal; o hospedeiro põe o da sua janela.
        public int Handle { get; set; }
    }

    public class CommandBars
    {
        readonly List<CommandBar> barras = new List<CommandBar>();

        public int Count { get { return barras.Count; } }

        // Base 1, como a coleção COM (Cdr.Item lê "Item" por reflexão).
        public CommandBar this[int i] { get { return barras[i - 1]; } }

        // Position: 0 esquerda … 4 flutuante.
        public CommandBar Add(string Name, int Position, bool Temporary)
        {
            var b = new CommandBar { Name = Name, NameLocal = Name, Position = Position };
            barras.Add(b);
            return b;
        }
    }

    public class CommandBar
    {
        public string Name { get; set; }
        public string NameLocal { get; set; }
        public bool Visible { get; set; }
        public int Position { get; set; }
        public int Width { get; set; } = 40;
        public int Height { get; set; } = 160;
        public Controls Controls { get; } = new Controls();
    }

    public class Controls
    {
        readonly List<string> classes = new List<string>();

        public int Count { get { return classes.Count; } }

        // Só anota o controle; o CorelDRAW criaria a classe (BriveVo.BarraUI) dentro da barra.
        public void AddCustomControl(string ClassName, string AssemblyPath, int Index, bool Temporary)
        {
            classes.Add(ClassName);
        }
    }
}
