/*
 * Builds a grid of thumbnail buttons as one XAML string, parses it with Ui.Parse, then wires each
 * button back to its item. Montar walks the sections and uses a WrapPanel of fixed squares when
 * Quadrado is set, or a UniformGrid of Colunas columns otherwise. It hands each picture to
 * MiniQuadrada or Miniatura. With MesmaAltura, Montar stores a per-section height in alturaSecao
 * before drawing that section's items, and both thumbnail methods read it. Clicks set Selecionado
 * and go to AoClicar or AoDuplo, and the ultimo and quando fields tell double clicks apart across
 * Montar calls.
 */
using System;using System.Collections.Generic;using System.Text;
namespace BriveVo{
/// <summary>
/// Item.Chave is compared with Selecionado to highlight the selected button; Secao groups items
/// under an optional title.
/// </summary>
sealed class Grade{public sealed class Item{public string Chave,Nome,Arquivo,Cor;}public sealed class Secao{public string Titulo;public List<Item> Itens=new List<Item>();}
public string Selecionado,CorMiniatura="#e9e4dc";public int Colunas=4;public double Tam=64;public Action<Item> AoClicar,AoDuplo;
//Menu(it) devolve as opções do item sob o botão direito; null = sem menu
public Func<Item,IList<Tuple<string,string,Action,bool>>> Menu;
//Ajuste(desenho):transformação extra aplicada à miniatura (ex.: cortar/encaixar). Não altera o item.
public Func<Svg.Desenho,Svg.Desenho> Ajuste;
//Miniaturas de uma seção todas com a mesma altura, centradas na caixa
public bool MesmaAltura;
//Quadrado:miniatura num quadrado fixo e painel quebrando linha em vez de colunas.
public bool Quadrado;
/// <summary>
/// Height shared with the thumbnail methods; 0 means no common height, so they fill their whole box
/// instead.
/// </summary>
double alturaSecao;
/// <summary>
/// Buttons are named g0, g1, … in output order, and the dictionary maps each name back to its item
/// after parsing; n counts every emitted item so the vazio text appears only when there were none.
/// </summary>
public object Montar(List<Secao> secoes,string vazio){var itens=new Dictionary<string,Item>();var sb=new StringBuilder("<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");int n=0;
foreach(var se in secoes){if(se.Itens.Count==0&&string.IsNullOrEmpty(se.Titulo))continue;
 if(!string.IsNullOrEmpty(se.Titulo))sb.Append("<TextBlock Text='"+Ui.Esc(se.Titulo)+"' Style='{DynamicResource Rotulo}' Margin='0,6,0,6'/>");
 sb.Append(Quadrado?"<WrapPanel Margin='-5,0,-5,4'>":"<UniformGrid Columns='"+Colunas+"' Margin='-4,0,-4,4'>");
 //A altura que cabe em Tam para o desenho mais largo da seção — todos os outros saem dela
 if(MesmaAltura){double maisLargo=0;foreach(var it in se.Itens){var d=Svg.Arquivo(it.Arquivo);if(!d.Vazio)maisLargo=Math.Max(maisLargo,(d.X1-d.X0)/Math.Max(1e-6,d.Y1-d.Y0));}alturaSecao=maisLargo>0?Math.Min(Tam-16,(Tam-16)/maisLargo):0;}
 // Here alturaSecao is already set: with Tam 64 the box is 48, so a section whose widest drawing
 // is twice as wide as tall gets 48/2 = 24, a section of only tall drawings gets 48, and an
 // all-Vazio section gets 0.
 foreach(var it in se.Itens){var k="g"+(n++);itens[k]=it;bool sel=it.Chave==Selecionado;
  var d=Svg.Arquivo(it.Arquivo);
  //Quadrado:miniatura num quadrado fixo
  if(Quadrado)sb.Append("<Button Name='"+k+"' Width='"+Ui.N(Tam+14)+"' Margin='5' Cursor='Hand' ToolTip='"+Ui.Esc(it.Nome)+"'><Button.Template><ControlTemplate TargetType='Button'><Border Name='b' CornerRadius='10' BorderThickness='"+(sel?"1.5":"1")+"' BorderBrush='"+(sel?"#ff9933":"#3b3835")+"' Background='"+(sel?"#3a2d1f":"#2d2b28")+"' Padding='6'><StackPanel><Border Width='"+Ui.N(Tam)+"' Height='"+Ui.N(Tam)+"' CornerRadius='7' Background='#242220' Padding='12'>"+MiniQuadrada(d,it.Cor)+"</Border><TextBlock Text='"+Ui.Esc(it.Nome)+"' FontSize='11' Foreground='"+(sel?"#ff9933":"#a39f9a")+"' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap' HorizontalAlignment='Center' Margin='0,6,0,0' MaxWidth='"+Ui.N(Tam)+"'/></StackPanel></Border><ControlTemplate.Triggers><Trigger Property='IsMouseOver' Value='True'><Setter TargetName='b' Property='BorderBrush' Value='{DynamicResource CorLaranja}'/></Trigger></ControlTemplate.Triggers></ControlTemplate></Button.Template></Button>");
  else sb.Append("<Button Name='"+k+"' Height='"+Ui.N(Tam+24)+"' Margin='4' Cursor='Hand' ToolTip='"+Ui.Esc(it.Nome)+"'>"
   +"<Button.Template><ControlTemplate TargetType='Button'><Border Name='b' CornerRadius='9' BorderThickness='"+(sel?"1.5":"1")+"' BorderBrush='"+(sel?"#ff9933":"#3b3835")+"' Background='"+(sel?"#3a2d1f":"#2d2b28")+"' Padding='6,8,6,6'>"
   +"<DockPanel><TextBlock DockPanel.Dock='Bottom' Text='"+Ui.Esc(it.Nome)+"' FontSize='10' Foreground='"+(sel?"#ff9933":"#a39f9a")+"' TextTrimming='CharacterEllipsis' TextWrapping='NoWrap' HorizontalAlignment='Center' Margin='0,4,0,0'/>"+Miniatura(d)+"</DockPanel>" 
   +"</Border><ControlTemplate.Triggers><Trigger Property='IsMouseOver' Value='True'><Setter TargetName='b' Property='BorderBrush' Value='{DynamicResource CorLaranja}'/></Trigger></ControlTemplate.Triggers></ControlTemplate></Button.Template></Button>");
 }sb.Append(Quadrado?"</WrapPanel>":"</UniformGrid>");}
 // A section that has only a title still leaves n at 0, so the vazio text shows below it.
 if(n==0)sb.Append("<TextBlock Text='"+Ui.Esc(vazio)+"' Foreground='{DynamicResource CorSuave}' FontSize='12.5' Margin='0,6'/>");
 sb.Append("</StackPanel>");object p=Ui.Parse(sb.ToString());
 // A click counts as double when the same key was clicked under 600 ms before; resetting ultimo
 // afterwards stops a third quick click from firing another double.
 foreach(var kv in itens){var it=kv.Value;Ui.Clique(p,kv.Key,()=>{bool duplo=ultimo==it.Chave&&(DateTime.Now-quando).TotalMilliseconds<600;
  ultimo=it.Chave;quando=DateTime.Now;Selecionado=it.Chave;if(duplo){ultimo=null;if(AoDuplo!=null)AoDuplo(it);}else if(AoClicar!=null)AoClicar(it);});
  // A failing menu for one item is logged and skipped, so the remaining items still get their
  // menus.
  if(Menu!=null)try{Ui.Menu((object)Ui.Achar((dynamic)p,kv.Key),Menu(it));}catch(Exception e){Log.Erro("menu",e);}}
 return p;}
/// <summary>
/// Last clicked key and its time, kept on the instance so they outlive a rebuild by Montar.
/// </summary>
string ultimo;DateTime quando;
//Miniatura no quadrado fixo de Tam, centrada
string MiniQuadrada(Svg.Desenho des,string corItem=null){if(Ajuste!=null)try{des=Ajuste(des)??des;}catch{}if(des.Vazio)return"";double a=Tam-24;string cor=corItem??CorMiniatura??"escuro";
 // The square leaves Tam-24 for the drawing, so the section height is scaled by a/(Tam-16): with
 // Tam 64 and alturaSecao 24, h = 24*40/48 = 20, and the width follows the drawing's proportion;
 // colour comes from the item's Cor, then CorMiniatura, then "escuro".
 if(MesmaAltura&&alturaSecao>0){double asp=(des.X1-des.X0)/Math.Max(1e-6,des.Y1-des.Y0);double h=alturaSecao*a/Math.Max(1e-6,Tam-16);
  // Centring is added by text replacement, so it only takes effect if des.Xaml emits "<Viewbox ".
  return"<Grid Width='"+Ui.N(a)+"' Height='"+Ui.N(a)+"'>"+des.Xaml(h*asp,h,cor).Replace("<Viewbox ","<Viewbox HorizontalAlignment='Center' VerticalAlignment='Center' ")+"</Grid>";}
 return des.Xaml(a,a,cor).Replace("<Viewbox ","<Viewbox HorizontalAlignment='Center' VerticalAlignment='Center' ");}
//Miniatura da célula em colunas: em MesmaAltura sai com a altura da seção e largura pela proporção do desenho
string Miniatura(Svg.Desenho des){
 // An Ajuste that throws or returns null leaves the original drawing in place.
 if(Ajuste!=null)try{des=Ajuste(des)??des;}catch{}
 if(MesmaAltura&&alturaSecao>0&&!des.Vazio){double asp=(des.X1-des.X0)/Math.Max(1e-6,des.Y1-des.Y0);
  return"<Grid Width='"+Ui.N(Tam-16)+"' Height='"+Ui.N(Tam-16)+"'>"+des.Xaml(alturaSecao*asp,alturaSecao,CorMiniatura??"escuro")
   .Replace("<Viewbox ","<Viewbox HorizontalAlignment='Center' VerticalAlignment='Center' ")+"</Grid>";}
 // Without CorMiniatura the drawing is 2 units smaller and uses "escuro"; Vazio drawings also
 // reach des.Xaml here, since Vazio is checked only on the common-height path.
 if(CorMiniatura!=null)return des.Xaml(Tam-16,Tam-16,CorMiniatura);return des.Xaml(Tam-18,Tam-18,"escuro");}
}
}
