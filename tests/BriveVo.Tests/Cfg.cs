using System;
using System.IO;

namespace BriveVo.Tests
{
    // Grava uma chave de Config durante o teste e devolve o arquivo como estava no fim.
    sealed class Cfg : IDisposable
    {
        readonly string arq; readonly string antes;
        public Cfg(string k, string v)
        {
            arq = Path.Combine(Pastas.Dados, k + ".txt");
            antes = File.Exists(arq) ? File.ReadAllText(arq) : null;
            if (v == null) File.Delete(arq); else Config.Gravar(k, v);
        }
        public void Dispose() { if (antes == null) File.Delete(arq); else File.WriteAllText(arq, antes); }
    }
}
