/*
 * Shows or collapses three panels from their open flags, sets each arrow glyph, then refreshes a
 * one-line summary for the first panel; it also attaches a callback to any event found by name
 * through reflection.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace BriveVo
{
    internal sealed partial class Otimizar : Ferramenta
    {
        private void Abertos()
        {
            Visibility vis = Visibility.Visible, col = Visibility.Collapsed;
            El("pnEncaixe").Visibility = encAberto ? vis : col;
            El("txSetaEnc").Text = encAberto ? "▾" : "▸";
            El("pnPecas").Visibility = pecAberto ? vis : col;
            El("txSetaPec").Text = pecAberto ? "▾" : "▸";
            El("pnLogos").Visibility = logAberto ? vis : col;
            El("txSetaLog").Text = logAberto ? "▾" : "▸";
            // Runs last so the summary matches the collapsed state just applied.
            Resumo();
        }
        private void Resumo()
        {
            try
            {
                // For example, rbMax checked gives "5 min"; with neither option checked the label
                // falls back to "1 min".
                string speed = Marcado("rbRapido") ? "30 s" : Marcado("rbMax") ? "5 min" : "1 min";
                // An open panel shows no summary; a collapsed one shows, for example, "12 mm · 30
                // s".
                El("txEncResumo").Text = encAberto ? "" : ((string)((dynamic)El("tbSp")).Text) + " mm · " + speed;
            }
            catch { }
        }
        
        private static void Evento(object alvo, string nome, Action<object, object> fazer)
        {
            try
            {
                EventInfo ev = alvo.GetType().GetEvent(nome);
                Ponte p = new Ponte { Fazer = fazer };
                // Binds Ponte's Chamar method, as the event's own handler type, to this Ponte
                // instance; if the signatures don't match, the exception is logged.
                var d = Delegate.CreateDelegate(ev.EventHandlerType, p, typeof(Ponte).GetMethod("Chamar"));
                ev.AddEventHandler(alvo, d);
            }
            catch (Exception e) { Log.Erro("evento " + nome, e); }
        }
    }
}
