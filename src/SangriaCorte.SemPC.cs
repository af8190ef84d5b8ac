/*
 * Removes a shape's PowerClip contents, falling back to replacing it with a plain curve copy, and
 * returns whichever shape survives.
 */
using System;
namespace BriveVo{
internal sealed partial class SangriaCorte:Ferramenta{
internal static object SemPC(object s){
dynamic f=s;
try{for(int n=0;n<2&&Cdr.TemPC(f);n++){try{
dynamic x=f.PowerClip.ExtractShapes();
if(x!=null)x.Delete();}catch{}}
if(!Cdr.TemPC(f)){
try{f.ConvertToCurves();}catch{}
return s;}
// Clipped contents remain after two extraction attempts, so a new curve built from the shape's
// outline replaces the original.
dynamic c=f.Layer.CreateCurve(f.Curve);
if(c!=null){
try{c.OrderFrontOf(f);}catch{}
try{f.Delete();}catch{}
try{c.ConvertToCurves();}catch{}
return c;}}
catch(Exception ex){Log.Erro("sem pc",ex);}
return s;}}}
