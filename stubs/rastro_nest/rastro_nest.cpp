// rastro_nest — SUBSTITUTO do motor nativo de encaixe, NÃO o otimizador real.
// Faz o trabalho de verdade sobre a entrada, só que simples: lê a instância que
// Encaixe.Instancia escreve, coloca cada unidade pela caixa já girada, no canto mais à
// esquerda e depois mais abaixo (bottom-left guloso) entre os ângulos permitidos, e devolve
// o layout no formato que Encaixe.Rodar lê. Sem dependências; g++ -shared -fPIC.
// No Windows, compilado em rastro_nest.dll (comando no README) e posto ao lado de BriveVo.dll,
// onde Motor.Carregar o procura.
#include <algorithm>
#include <atomic>
#include <chrono>
#include <cmath>
#include <cstdlib>
#include <cstring>
#include <stdexcept>
#include <string>
#include <vector>

#ifndef M_PI   // o MSVC e o MinGW não o definem sem _USE_MATH_DEFINES
#define M_PI 3.14159265358979323846
#endif

#ifdef _WIN32
#define EXPORTA extern "C" __declspec(dllexport)
#else
#define EXPORTA extern "C" __attribute__((visibility("default")))
#endif

namespace {
std::atomic<bool> parado{false};
std::atomic<float> melhor{0};

// ------------------------------------------------------------ JSON mínimo (só leitura)
struct Val {
    enum Tipo { Nulo, Num, Txt, Lista, Obj } t = Nulo;
    double n = 0; std::string s;
    std::vector<Val> l; std::vector<std::pair<std::string, Val>> o;
    const Val* operator[](const char* k) const {
        if (t == Obj) for (auto& p : o) if (p.first == k) return &p.second;
        return nullptr;
    }
};

struct Leitor {
    const char* p;
    void erro(const char* m) { throw std::runtime_error(m); }
    void esp() { while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n') p++; }
    void espera(char c) { esp(); if (*p != c) erro("JSON inválido"); p++; }
    std::string texto() {
        espera('"'); std::string s;
        while (*p != '"') {
            if (!*p) erro("texto sem fim");
            if (*p == '\\') { p++; if (!*p) erro("texto sem fim"); if (*p == 'u') { s += '?'; for (int k = 0; k < 4 && p[1]; k++) p++; } else s += *p; p++; }
            else s += *p++;
        }
        p++; return s;
    }
    // Número à mão: strtod depende do locale do processo.
    double numero() {
        double sinal = 1, v = 0, esc = 1; int ex = 0, sx = 1; bool dig = false;
        if (*p == '-' || *p == '+') sinal = *p++ == '-' ? -1 : 1;
        while (*p >= '0' && *p <= '9') { v = v * 10 + (*p++ - '0'); dig = true; }
        if (*p == '.') { p++; while (*p >= '0' && *p <= '9') { esc /= 10; v += (*p++ - '0') * esc; dig = true; } }
        if (!dig) erro("valor inválido");
        if (*p == 'e' || *p == 'E') { p++; if (*p == '-' || *p == '+') sx = *p++ == '-' ? -1 : 1; while (*p >= '0' && *p <= '9') ex = ex * 10 + (*p++ - '0'); }
        return sinal * v * std::pow(10.0, sx * ex);
    }
    Val valor() {
        esp(); Val v;
        if (*p == '{') {
            v.t = Val::Obj; p++; esp();
            if (*p == '}') { p++; return v; }
            for (;;) { std::string k = texto(); espera(':'); v.o.emplace_back(k, valor()); esp(); if (*p != ',') break; p++; }
            espera('}');
        } else if (*p == '[') {
            v.t = Val::Lista; p++; esp();
            if (*p == ']') { p++; return v; }
            for (;;) { v.l.push_back(valor()); esp(); if (*p != ',') break; p++; }
            espera(']');
        } else if (*p == '"') { v.t = Val::Txt; v.s = texto(); }
        else if (!strncmp(p, "true", 4)) { v.t = Val::Num; v.n = 1; p += 4; }
        else if (!strncmp(p, "false", 5)) { v.t = Val::Num; p += 5; }
        else if (!strncmp(p, "null", 4)) p += 4;
        else { v.t = Val::Num; v.n = numero(); }
        return v;
    }
};

const Val& Pede(const Val* v, Val::Tipo t, const char* nome) {
    if (!v || v->t != t) throw std::runtime_error(std::string("faltou ") + nome);
    return *v;
}

// ------------------------------------------------------------ geometria
struct Caixa { double x0, y0, x1, y1; };
struct Posto { double x, y, w, h; };

// Gira em graus no sentido anti-horário em torno da origem, como Geo.Transformar.
Caixa Girada(const std::vector<double>& q, double graus) {
    double r = graus * M_PI / 180, c = std::cos(r), s = std::sin(r);
    Caixa b{1e300, 1e300, -1e300, -1e300};
    for (size_t i = 0; i < q.size(); i += 2) {
        double x = q[i] * c - q[i + 1] * s, y = q[i] * s + q[i + 1] * c;
        b.x0 = std::min(b.x0, x); b.y0 = std::min(b.y0, y); b.x1 = std::max(b.x1, x); b.y1 = std::max(b.y1, y);
    }
    return b;
}

double Area(const std::vector<double>& q) {
    double a = 0;
    for (size_t i = 0; i < q.size(); i += 2) { size_t j = (i + 2) % q.size(); a += q[i] * q[j + 1] - q[j] * q[i + 1]; }
    return std::fabs(a / 2);
}

struct Item { int id, demanda; std::vector<double> pts, angs; double area; };

// Número sem locale, com 6 casas.
void Num(std::string& o, double v) {
    long long r = std::llround(v * 1e6);
    if (r < 0) { o += '-'; r = -r; }
    std::string f = std::to_string(r % 1000000);
    o += std::to_string(r / 1000000) + '.' + std::string(6 - f.size(), '0') + f;
}

std::string Resolver(const char* json, double segundos) {
    Leitor L{json};
    Val raiz = L.valor();
    double H = Pede(raiz["strip_height"], Val::Num, "strip_height").n;
    const Val* sep = raiz["min_item_separation"];
    double d = sep && sep->t == Val::Num ? sep->n : 0;
    std::vector<Item> itens;
    for (auto& it : Pede(raiz["items"], Val::Lista, "items").l) {
        Item m;
        m.id = (int)Pede(it["id"], Val::Num, "id").n;
        m.demanda = (int)Pede(it["demand"], Val::Num, "demand").n;
        const Val* sh = it["shape"];
        for (auto& pt : Pede(sh ? (*sh)["data"] : nullptr, Val::Lista, "shape.data").l) {
            if (pt.t != Val::Lista || pt.l.size() != 2 || pt.l[0].t != Val::Num || pt.l[1].t != Val::Num) throw std::runtime_error("ponto inválido");
            m.pts.push_back(pt.l[0].n); m.pts.push_back(pt.l[1].n);
        }
        if (m.pts.size() < 6) throw std::runtime_error("polígono com menos de 3 pontos");
        const Val* ori = it["orientation"];
        const Val& rot = Pede(ori ? (*ori)["rotation"] : nullptr, Val::Obj, "orientation.rotation");
        std::string modo = Pede(rot["mode"], Val::Txt, "mode").s;
        if (modo == "discrete") { for (auto& a : Pede(rot["angles"], Val::Lista, "angles").l) m.angs.push_back(a.n); }
        else if (modo == "stepped") {
            double passo = Pede(rot["step"], Val::Num, "step").n;
            if (passo <= 0) throw std::runtime_error("step inválido");
            for (double a = 0; a < 360 - 1e-9; a += passo) m.angs.push_back(a);
        }
        else if (modo == "continuous") m.angs = {0, 90, 180, 270};   // caixas: os ângulos retos bastam
        else throw std::runtime_error("mode desconhecido: " + modo);
        if (m.angs.empty()) throw std::runtime_error("sem ângulos");
        m.area = Area(m.pts);
        itens.push_back(m);
    }
    // maiores primeiro
    std::vector<const Item*> fila;
    for (auto& m : itens) for (int k = 0; k < m.demanda; k++) fila.push_back(&m);
    std::stable_sort(fila.begin(), fila.end(), [](const Item* a, const Item* b) { return a->area > b->area; });

    auto fim = std::chrono::steady_clock::now() + std::chrono::duration<double>(segundos > 0 ? segundos : 1e9);
    std::vector<Posto> postos;
    std::string saida = "{\"layout\":{\"placed_items\":[";
    double frente = 0, usado = 0;   // frente = maior x já ocupado
    for (const Item* m : fila) {
        // Parado (ou sem tempo), o resto vai em fila depois da frente: o melhor até aqui, inteiro.
        bool pressa = parado || std::chrono::steady_clock::now() > fim;
        double bd = 1e300, bx = 0, by = 0, ba = 0; Caixa bb{};
        for (double a : m->angs) {
            Caixa b = Girada(m->pts, a);
            double w = b.x1 - b.x0, h = b.y1 - b.y0, ymax = std::max(0.0, H - h);
            std::vector<double> xs{postos.empty() ? 0 : frente + d}, ys{0};
            if (!pressa) for (auto& q : postos) { xs.push_back(q.x + q.w + d); ys.push_back(q.y + q.h + d); }
            xs.push_back(0);
            std::sort(xs.begin(), xs.end()); std::sort(ys.begin(), ys.end());
            bool achou = false;
            for (double x : xs) {
                if (x + w >= bd) break;
                for (double y : ys) {
                    if (y > ymax) break;
                    bool livre = true;
                    for (auto& q : postos)
                        if (x < q.x + q.w + d && q.x < x + w + d && y < q.y + q.h + d && q.y < y + h + d) { livre = false; break; }
                    if (livre) { bd = x + w; bx = x; by = y; ba = a; bb = b; achou = true; break; }
                }
                if (achou) break;
            }
        }
        postos.push_back({bx, by, bb.x1 - bb.x0, bb.y1 - bb.y0});
        frente = std::max(frente, bd); usado += m->area;
        if (postos.size() > 1) saida += ',';
        saida += "{\"item_id\":" + std::to_string(m->id) + ",\"transformation\":{\"rotation\":";
        Num(saida, ba); saida += ",\"translation\":["; Num(saida, bx - bb.x0); saida += ','; Num(saida, by - bb.y0); saida += "]}}";
    }
    saida += "]}}";
    float dens = frente > 0 && H > 0 ? (float)std::min(1.0, usado / (frente * H)) : 0;
    for (float v = melhor; dens > v && !melhor.compare_exchange_weak(v, dens);) {}
    return saida;
}

char* Copia(const std::string& s) {
    char* r = (char*)std::malloc(s.size() + 1);
    if (r) std::memcpy(r, s.c_str(), s.size() + 1);
    return r;
}
}  // namespace

// A semente e os workers servem ao otimizador real; o guloso é um só e determinístico.
EXPORTA char* rmx_resolver(const char* json, double segundos, unsigned long long semente, unsigned int workers) {
    (void)semente; (void)workers;
    try { return Copia(Resolver(json ? json : "", segundos)); }
    catch (const std::exception& e) {
        std::string m;
        for (char c : std::string(e.what())) { if (c == '"' || c == '\\') m += '\\'; m += c; }
        return Copia("{\"erro\":\"" + m + "\"}");
    }
}
EXPORTA void rmx_liberar(char* p) { std::free(p); }
EXPORTA void rmx_parar() { parado = true; }
EXPORTA void rmx_reiniciar() { parado = false; melhor = 0; }
EXPORTA float rmx_melhor() { return melhor; }
