/*
 * Builds XAML text for a Canvas that starts invisible and, once loaded and after a delay, fades in
 * and, unless soFade, slides down from queda above into place.
 */
using System.Globalization;

namespace BriveVo {
internal sealed partial class Otimizar : Ferramenta {
 private static string Entrada(double atraso, double queda, bool soFade) {
  // The invariant culture keeps a dot decimal separator, so atraso 1.5 gives "0:0:1.500".
  string inicio = "0:0:" + atraso.ToString("0.000", CultureInfo.InvariantCulture);
  string deslocamento = soFade ? "" : "<Canvas.RenderTransform><TranslateTransform Y='-" + Ui.N(queda) + "'/></Canvas.RenderTransform>";
  string descida = soFade ? "" : "<DoubleAnimation Storyboard.TargetProperty='RenderTransform.(TranslateTransform.Y)' To='0' Duration='0:0:0.32'>"
   + "<DoubleAnimation.EasingFunction><CubicEase EasingMode='EaseOut'/></DoubleAnimation.EasingFunction></DoubleAnimation>";
  // The returned string leaves the Canvas element open.
  return "<Canvas Opacity='0'>" + deslocamento
   + "<Canvas.Triggers><EventTrigger RoutedEvent='FrameworkElement.Loaded'><BeginStoryboard>"
   + "<Storyboard BeginTime='" + inicio + "'><DoubleAnimation Storyboard.TargetProperty='Opacity' To='1' Duration='0:0:0.22'/>"
   + descida
   + "</Storyboard></BeginStoryboard></EventTrigger></Canvas.Triggers>";
 }
}
}
