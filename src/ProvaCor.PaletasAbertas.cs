/*
 * Gathers the palettes used for the colour proof, trying the open palettes first, then all
 * palettes, then the active one, keeping only palettes with colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace BriveVo
{
 internal sealed partial class ProvaCor:Ferramenta{
  static List<Pal> PaletasAbertas(){
   var l=new List<Pal>();var vistos=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
   dynamic app=Painel.Corel.App;object abertas=null;
   // Any exception here is swallowed and leaves the collection null.
   try{abertas=app.PaletteManager.OpenPalettes;}catch{}
   foreach(object p in Colecao(abertas))Adicionar(l,vistos,p);
   if(l.Count==0){object todas=null;try{todas=app.Palettes;}catch{}foreach(object p in Colecao(todas))Adicionar(l,vistos,p);}
   // Se nenhuma coleção trouxe paletas, ao menos a paleta ATIVA entra na lista.
   if(l.Count==0){try{Adicionar(l,vistos,app.ActivePalette);}catch{}}
   Log.Info("prova de cor: paletas ativas = "+string.Join(", ",l.Select(x=>x.Nome+" ("+x.Total+")")));
   return l;}
  static void Adicionar(List<Pal> l,HashSet<string> vistos,dynamic p,string nome=null){
   if(p==null)return;
   // Unreadable names all become "Paleta", so only the first such palette survives the duplicate
   // check.
   string n=nome;if(n==null){try{n=(string)p.Name;}catch{n="Paleta";}}
   int t=0;try{t=(int)p.ColorCount;}catch{}
   // Names are compared ignoring case, and palettes with an unreadable or zero colour count are
   // dropped.
   if(t<=0)return;if(!vistos.Add(n))return;
   l.Add(new Pal{Nome=n,Obj=p,Total=t});}
 }
}
