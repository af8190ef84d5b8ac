/*
 * Handles the answer to whether pieces that lack a cut line should get one. On yes, it collects
 * the shapes of pieces with neither cut nor bleed, styles the guide shapes, and runs the automatic
 * bleed and cut on each shape inside one undo step. It then restores the selection and
 * re-analyses. On no, it only hides the guides and redraws.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using WForms = System.Windows.Forms;
using Color = System.Windows.Media.Color;
using System.Windows.Threading;
using BriveVo;
namespace BriveVo{
internal sealed partial class Otimizar:Ferramenta{
/// <summary>
/// Matches either word regardless of case. When Type is 7 it also checks the contained shapes, down
/// to depth 6, and any error counts as false.
/// </summary>
static bool NomeSangria(object s,int nivel){
try{
string n=(((string)(((dynamic)s).Name)??"")).ToLowerInvariant();
if(n.Contains("sangria")||n.Contains("bleed"))return true;
if(nivel<6 && (int)(((dynamic)s).Type)==7){
foreach(var f in ((dynamic)s).Shapes)
if(NomeSangria(f,nivel+1))return true;}}catch{}
return false;}
/// <summary>
/// The colour changes only when verde is set; hiding the guides and saving the setting always
/// happen.
/// </summary>
void GuiasVerdesOcultas(bool verde){
if(verde){try{
corGuia=SangriaCorte.CorGuidelines();
((dynamic)El("btCorGuia")).Background=Ui.Pincel(HexGuia);}catch(Exception e){Log.Erro("guia verde",e);}}
try{((dynamic)El("ckOcultarGuias")).IsChecked=true;}catch{}
Config.Gravar("imp_ocultar_guias","1");}
void SemCorteNao(){PerguntaSemCorte(0);try{((dynamic)El("pnSemCorte")).UpdateLayout();}catch{};
GuiasVerdesOcultas(false);
if(res!=null && res.Cartelas.Count>0)Desenhar();
else if(pecas.Count>0)DesenharOriginal();
Painel.Status("Linhas guias ocultas. Peças sem linha de corte entram no encaixe pelo contorno da arte.",Estilos.Suave);}
async void SemCorteSim(){
if(rodando){Painel.Status("Espere o encaixe terminar ou clique em PARAR.",Estilos.Laranja);return;}
PerguntaSemCorte(0);
try{
Cdr.ExigirDoc();
var antes=Cdr.Selecao();
var alvos=new List<object>();
foreach(Peca bi in pecas.Where(x=>!x.TemCorte && !TemSangria(x))){
foreach(int i in bi.Objs){
Objeto o=objs.FirstOrDefault(x=>x.I==i);
bool faltando=o==null;
// Targets objects that have a shape and are either art or not guides; indices with no matching
// object are skipped.
if(!faltando && o.Shape!=null && (o.NArte!=0 || o.NGuia<=0))alvos.Add(o.Shape);}}
// Returns before ocupado is set, so there is nothing to reset.
if(alvos.Count==0)return;
ocupado=true;
IniciarCarga("Adicionando sangria e linha de corte…");
await Respirar();
var criados=new List<object>();
int ok=0,falhas=0;
// One undo step covers the guide styling and every created bleed.
using(new Cdr.Mm())using(new Cdr.Desfazer("Sangria e corte")){
object cor=null;
try{cor=SangriaCorte.CorGuidelines();}catch{}
foreach(object gs in guiaShapes){
try{SangriaCorte.EstiloGuia(gs,cor);}
catch(Exception e){Log.Erro("guia padrão",e);}}
for(int i=0;i<alvos.Count;i++){
// A null result counts as a failure, and the loop goes on to the next shape.
try{if(SangriaCorte.Automatico(alvos[i],criados)!=null)ok++;else falhas++;}
catch(Exception e){Log.Erro("sangria automática",e);falhas++;}
// Progress is the fraction done, so 1 of 4 gives 0.25. Respirar yields so the UI can repaint
// between pieces.
ProgressoCarga((i+1.0)/alvos.Count);await Respirar();}}
// Reselects what was selected before, plus the newly created shapes.
try{Cdr.Doc.ClearSelection();foreach(dynamic s in antes){try{var nome=s.Name;s.AddToSelection();}catch{}} foreach(dynamic c in criados){try{c.AddToSelection();}catch{}}}catch(Exception e){Log.Erro("selecionar de novo",e);}
PararCarga();
GuiasVerdesOcultas(true);
Analisar();ocupado=false;
PerguntaSemCorte(0);
if(falhas>0)Painel.Status(""+ok+" peça(s) com sangria e corte; "+falhas+" não puderam ser processadas.",Estilos.Laranja);
else Painel.Status("Corte e sangria adicionados. Clique em ENCAIXAR.",Estilos.Verde);
MostrarFeito();
}catch(AvisoException av){ocupado=false;PararCarga();Painel.Status(av.Message,Estilos.Laranja);}
catch(Exception e){ocupado=false;PararCarga();Log.Erro("sem corte sim",e);Painel.Status("Não consegui adicionar a sangria e o corte.",Estilos.Laranja);}}
}}
