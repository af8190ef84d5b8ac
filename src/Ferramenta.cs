/*
 * Base for each panel tool. Montar wraps the tool's Corpo XAML in a StackPanel, parses it, keeps
 * it as Raiz, runs the shared wiring and then the tool's own Ligar. The El, Clique, Num and
 * Marcado helpers all look up named elements under Raiz, so they only work after Montar has run.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace BriveVo
{
    // === Ferramenta =======================================================
    // Cada ferramenta monta seu conteúdo a partir de XAML: cabeçalho, conteúdo, base.
    internal abstract class Ferramenta
    {
        protected dynamic Raiz;            // StackPanel do conteúdo
        public abstract string Titulo { get; }
        protected abstract string Corpo { get; }
        protected abstract void Ligar();

        protected CorelHost Corel { get { return Painel.Corel; } }
        public virtual string Sub { get { return null; } }
        public virtual void AoAbrir() { }
        public virtual void AoFechar() { }
        // True se consumiu o Voltar (ex.: que estava dentro de um encaixe).
        public virtual bool Voltar() { return false; }

        public object Montar()
        {
            dynamic raiz = Ui.Parse("<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" + Corpo + "</StackPanel>");
            // Raiz is assigned before Ligar so the subclass's El and Clique calls can find their
            // elements.
            Raiz = raiz;
            Comuns.Ligar(raiz);
            Ligar();
            return raiz;
        }

        protected dynamic El(string n) { return Ui.Achar(Raiz, n); }
        protected void Clique(string n, Action a) { Ui.Clique(Raiz, n, a); }
        protected void Aviso(string t, bool? ok = null) { Painel.Aviso(t, ok); }
        protected void DefinirSub(string t) { if (Painel.Atual != null) Painel.Atual.DefinirSub(t); }

        /// <summary>
        /// The element's Text is parsed, and padrao is the fallback value that is passed along with
        /// it.
        /// </summary>
        protected double Num(string nome, double padrao = 0)
        {
            return Ui.Num((string)El(nome).Text, padrao);
        }

        protected bool Marcado(string nome)
        {
            // Any exception, such as an element without IsChecked, counts as unchecked.
            try { return El(nome).IsChecked == true; }
            catch { return false; }
        }
    }
}
