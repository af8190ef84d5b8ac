/*
 * Shows one clickable swatch for each color CoresDe finds in the current selection, but only when
 * there are two or more; clicking a swatch swaps that color.
 */
using System; using System.Collections.Generic;
namespace BriveVo {
 internal sealed partial class NumerosMx : Ferramenta {
  void CoresSelecao(){
   // Having no document, selecting 400 or more shapes, or hitting any exception leaves the list
   // empty, which hides the panel.
   var ls=new List<string>(); try{ if(Cdr.TemDoc){var s=Cdr.Selecao(); if(s.Count>0 && s.Count<400) ls=CoresDe(s,new List<object>());}}catch{}
   coresEstilo=ls; bool v=ls.Count>1;
   El("pnCores").Visibility=v?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;
   if(!v){El("listaCores").Content=null; return;}
   var x=new System.Text.StringBuilder("<WrapPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");
   for(int i=0;i<ls.Count;i++){string o; bool dx=atualOrig.TryGetValue(ls[i],out o); x.Append("<Border Margin='0,0,8,8'>"+Xb.Cor("cor"+i,ls[i],30,dx?"Trocada (original "+o+"). Clique para escolher outra":"Clique para trocar esta cor (paleta do CorelDRAW)",dx)+"</Border>");}
   x.Append("</WrapPanel>"); object u=Ui.Parse(x.ToString());
   // Copying into c gives each handler its own color, since every closure over the loop variable i
   // would see ls.Count.
   for(int i=0;i<ls.Count;i++){var c=ls[i]; Ui.Clique(u,"cor"+i,()=>TrocarNaSelecao(c));}
   El("listaCores").Content=u;
  }
 }
}
