/*
 * Option values with defaults and three constants; Rolo is derived and is true whenever H is zero
 * or negative.
 */
namespace BriveVo {
    internal sealed class Opcoes {
        public double W = 840, H = 350, Sp = 0.5, Mg = 1; public int Giro = 3; public double Segundos = 60;
        public bool SangriaPorBaixo = true, Sep = true, Marcas = true, CorteCart = true, Cantos = true; public bool Conferir = true;
        public const double MkOff = 5, MkLen = 10, MkW = 0.5;
        public double Raio = 5;
        public bool Rolo => H <= 0;
        public bool Fundo;
        public const double Gap = 40;
    }
}
