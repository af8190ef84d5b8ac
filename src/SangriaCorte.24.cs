using System.Xml.Serialization;

namespace BriveVo
{
    internal sealed partial class SangriaCorte : Ferramenta
    {
    }
}
