/*
 * Lists the saved fit files (*.rmx) in the fits folder, newest first, and lets the user pick one,
 * open it in the Otimizar tool, or delete it. Each redraw rebuilds the whole list as a XAML
 * string, parses it, wires one click handler per card, and then swaps it into the 'lista'
 * placeholder. The chosen file's full path lives in 'sel'. Selecting a card, typing in the search
 * box or deleting a file all set the state and call Desenhar again.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;

namespace BriveVo {
// === Meus encaixes ======================================================
// Os encaixes do Otimizar salvos, guardados na Biblioteca -> Encaixes.
internal sealed class EncaixesSalvos : Ferramenta{
 /// <summary>
 /// The Otimizar tool that 'Abrir' hands the selected file to.
 /// </summary>
 readonly Otimizar otm;
 /// <summary>
 /// Full path of the selected file, or null. It is compared against paths from GetFiles to mark the
 /// current card.
 /// </summary>
 string sel;
 public EncaixesSalvos(Otimizar o){otm=o;}
 public override string Titulo{get{return "Encaixes salvos";}}
 protected override string Corpo{get{return
   Xb.Busca("tbBusca","Buscar modelo…")+
   "<ContentControl Name='lista' Focusable='False'/>"+
   Xb.Linha(12,Xb.Bt("btAbrir","Abrir","pri","importar",null,true),
               Xb.Bt("btPasta","Pasta","sec","pasta_nova",null,true))+
   Xb.Info("Selecione as peças no CorelDRAW antes de abrir: o BriveVo reconhece as peças parecidas e repete o encaixe.");
 }}
 protected override void Ligar(){
  Clique("btAbrir",()=>{
   if(sel==null) throw new AvisoException("Escolha um encaixe.");
   // The Otimizar panel is opened first, and then the selected file is loaded into it.
   var f=otm; Painel.Abrir(f); f.Abrir(sel);});
  Clique("btPasta",()=> System.Diagnostics.Process.Start("explorer.exe","\""+Pastas.Encaixes+"\""));
  dynamic busca = El("tbBusca");
  busca.TextChanged+= new System.Windows.Controls.TextChangedEventHandler((o,e)=>
   Ui.Seguro("busca",new Action(Desenhar)));
 }
 public override void AoAbrir(){Desenhar();}
 void Desenhar(){
  var f = new System.Text.StringBuilder(
   "<StackPanel xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");
  // A null Text becomes "", so an empty or blank search shows every file.
  string busca = ((string)El("tbBusca").Text??"").Trim();
  // The filter is a case-insensitive substring match on the name without its extension. For
  // example, "cam" matches "Camisa P.rmx".
  var arq = Directory.GetFiles(Pastas.Encaixes,"*.rmx")
            .OrderByDescending(File.GetLastWriteTime).Where(f2=>busca.Length==0 ||
            Path.GetFileNameWithoutExtension(f2).IndexOf(busca,StringComparison.OrdinalIgnoreCase)>=0).ToList();
  if(arq.Count==0)
   f.Append("<Border BorderBrush='{DynamicResource CorLinha}' BorderThickness='1' CornerRadius='10' Padding='14'>"+
            "<TextBlock Text='Nenhum encaixe salvo. Depois de encaixar, clique em SALVAR.' Foreground='{DynamicResource CorSuave}' FontSize='12.5' TextAlignment='Center'/></Border>");
  for(int i=0;i<arq.Count;i++){
   string meta="";
   string nome=Path.GetFileNameWithoutExtension(arq[i]);
   try{
    // Any failure while reading the file or its fields (bad JSON, a missing key, a wrong type)
    // falls back to the "arquivo antigo" label instead of dropping the card.
    var d=Json.Ler(File.ReadAllText(arq[i]));
    int pc=((object[])d["pecas"]).Length;
    // The stored width is divided by 10 and labelled cm. For example, w=1250 is shown as 125.
    double w=Convert.ToDouble(d["w"])/10;
    meta=pc+" peças · "+Ui.Br(w,"0.#")+" cm · "+Ui.Br(Convert.ToDouble(d["util"]),"0.0")+"%";
   }catch{meta="arquivo antigo";}
   bool cur = arq[i]==sel;
   f.Append("<Grid Margin='0,0,0,8'>"+
    "<Button Name='e"+i+"' Style='{DynamicResource CartaoBt}'"+(cur?" BorderBrush='{DynamicResource CorLaranja}'":"")+">"+
     "<StackPanel Margin='0,0,30,0'>"+
     "<TextBlock Text='"+Ui.Esc(nome)+"' FontSize='12.5' FontWeight='SemiBold'/>"+
     "<TextBlock Text='"+Ui.Esc(meta)+"' FontSize='11' Foreground='{DynamicResource CorSuave}'/>"+
     "</StackPanel></Button>"+
    "<Button Name='x"+i+"' Style='{DynamicResource Passo}' HorizontalAlignment='Right' Margin='0,0,10,0' Height='30' ToolTip='Apagar'>"+
     Icones.Xaml("lixeira",16,"{Binding Foreground, RelativeSource={RelativeSource AncestorType=Button}}","#2d2b28")+"</Button>"+
    "</Grid>");
  }
  f.Append("</StackPanel>");
  object pn=Ui.Parse(f.ToString());
  // The indexes here must match the e{i}/x{i} names emitted above, since both loops walk the same
  // list.
  for(int i=0;i<arq.Count;i++){
   // The path is copied into a per-iteration local because C# for-loop lambdas share the single
   // variable i.
   string a=arq[i];
   Ui.Clique(pn,"e"+i,new Action(()=>{sel=a;Desenhar();}));
   // The selection is cleared when its file is deleted, so 'Abrir' cannot pass a path that no
   // longer exists.
   Ui.Clique(pn,"x"+i,new Action(()=>{File.Delete(a);if(sel==a)sel=null;Desenhar();Aviso("Encaixe apagado.");}));
  }
  dynamic raiz=El("lista"); raiz.Content=pn;
 }
}
}
