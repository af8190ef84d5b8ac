/*
 * Base for tools still being migrated. The body is a single info notice, and Ligar attaches
 * nothing.
 */
namespace BriveVo
{

    abstract class Pendente : Ferramenta
    {
        protected override string Corpo
        {
            get { return Xb.Info("Esta ferramenta está sendo migrada para o novo BriveVo e chega na próxima atualização."); }
        }

        protected override void Ligar()
        {
        }
    }
}
