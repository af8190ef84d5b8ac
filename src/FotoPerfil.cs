/*
 * Keeps the avatar for the logged-in user: a cached display name and an optional downloaded photo,
 * each saved under the plugin data folder and mirrored in static fields. LerInfo loads the saved
 * url and name once. Atualizar picks the name, downloads the photo, crops it to a square PNG on a
 * worker thread and swaps it into place. Each change that affects the avatar raises Mudou through
 * Ui.NaTela via Avisar. Xaml builds the avatar markup from the cached name and the photo file, and
 * Limpar erases both files and the cached state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace BriveVo {
  // A imagem de perfil que aparece nos paineis do plugin, ao lado do nome do usuario logado.
  // As iniciais (nome ou, se nao tiver, email) sao a parte certa; a foto e um bonus que chega quando der.
  internal static class FotoPerfil {
    private const int Lado = 128;
    private static string urlCache;
    private static string nomeCache;
    /// <summary>
    /// Set before the file is read, so a missing or unreadable info file is not retried during the
    /// process; Limpar also sets it so the deleted file is not read back.
    /// </summary>
    private static bool lido;
    /// <summary>
    /// Holds the URL being downloaded, so a second Atualizar call for the same URL returns while
    /// the first is still running; it is reset in the finally block.
    /// </summary>
    private static string baixando; // mesma URL nao sai baixando em paralelo

    /// <summary>
    /// When true, Xaml ignores the photo file even if it exists; a successful download sets it back
    /// to false.
    /// </summary>
    public static bool SemImagem;

    private static string ArqFoto { get { return Path.Combine(Pastas.Dados, "foto-perfil.png"); } }
    private static string ArqInfo { get { return Path.Combine(Pastas.Dados, "foto-perfil.json"); } }

    public static event Action Mudou;

    private static void LerInfo() {
      if (lido) return;
      lido = true;
      try {
        if (!File.Exists(ArqInfo)) return;
        Dictionary<string, object> d = Json.Ler(File.ReadAllText(ArqInfo));
        urlCache = Json.Texto(d, "url");
        nomeCache = Json.Texto(d, "nome");
      } catch {
        // sem meta, baixa de novo na proxima abertura
      }
    }

    private static void GravarInfo() {
      try {
        File.WriteAllText(ArqInfo, Json.Escrever(new Dictionary<string, object> {
          {"url", urlCache ?? ""}, {"nome", nomeCache ?? ""}
        }));
      } catch {
        // ignora
      }
    }

    private static void Avisar() {
      // Copied to a local first, so a handler that unsubscribes between the null check and the
      // call cannot leave a null delegate to invoke.
      Action m = Mudou;
      if (m != null) Ui.NaTela("foto do perfil", m);
    }

    // So grava o nome se ainda nao tiver outro.
    public static void NomeSeVazio(string nome) {
      LerInfo();
      if (string.IsNullOrWhiteSpace(nomeCache) && !string.IsNullOrWhiteSpace(nome)) {
        nomeCache = nome.Trim();
        GravarInfo();
        Avisar();
      }
    }

    public static async void Atualizar(string nome, string email, string foto) {
      try {
        LerInfo();
        // The name comes from the trimmed name, then the trimmed email, then the cached value; for
        // example, a blank name with email "a@b" gives "a@b".
        string novoNome = !string.IsNullOrWhiteSpace(nome) ? nome.Trim()
                        : (!string.IsNullOrWhiteSpace(email) ? email.Trim() : nomeCache);
        bool mudouNome = novoNome != nomeCache;
        nomeCache = novoNome;

        foto = (foto ?? "").Trim();
        if (foto.Length == 0 || (!foto.StartsWith("https://") && !foto.StartsWith("http://"))) {
          // sem foto: avisa so se mudou alguma coisa
          bool tinha = File.Exists(ArqFoto) || !string.IsNullOrEmpty(urlCache);
          Apagar(ArqFoto);
          urlCache = "";
          GravarInfo();
          if (tinha || mudouNome) Avisar();
          return;
        }
        // The same URL with the file already on disk needs no download; only a name change is
        // saved and announced.
        if (foto == urlCache && File.Exists(ArqFoto)) {
          if (mudouNome) {
            GravarInfo();
            Avisar();
          }
          return;
        }
        if (baixando == foto) {
          return;
        }
        baixando = foto;
        // A name change is announced before the download, so the initial updates without waiting
        // for the photo.
        if (mudouNome) {
          GravarInfo();
          Avisar();
        }

        byte[] png = null;
        try {
          // If the download or the decode throws, the error is logged, png stays null, and the
          // existing photo and url are kept.
          byte[] bruto = await Baixar(Reduzida(foto));
          png = await Task.Run(() => Quadrado128(bruto));
        } catch (Exception e) {
          Log.Info("foto do perfil não baixou (" + foto + "): " + e.Message);
        } finally {
          baixando = null;
        }
        if (png == null) return;

        // The PNG is written to a side file and then moved into place, so the photo file never
        // holds a partial image. File.Move fails when the target exists, which is why the old file
        // is deleted first.
        string tmp = ArqFoto + ".novo";
        File.WriteAllBytes(tmp, png);
        Apagar(ArqFoto);
        File.Move(tmp, ArqFoto);
        urlCache = foto;
        GravarInfo();
        SemImagem = false; // imagem voltou: pode desenhar de novo
        Log.Info("foto do perfil atualizada: " + foto);
        Avisar();
      } catch (Exception e) {
        Log.Erro("foto do perfil", e);
      }
    }

    public static void Limpar() {
      Apagar(ArqFoto);
      Apagar(ArqInfo);
      urlCache = null;
      nomeCache = null;
      lido = true;
      Avisar();
    }

    private static void Apagar(string f) {
      try {
        if (File.Exists(f)) File.Delete(f);
      } catch {
        // ignora
      }
    }

    // URL do wixstatic: o caminho .../v1/<transformacao>.../arquivo abre as transformacoes
    // da imagem original; troca por um recorte quadrado no tamanho pedido.
    internal static string Reduzida(string url) {
      Uri u;
      if (!Uri.TryCreate(url, UriKind.Absolute, out u)
          || !u.Host.Equals("static.wixstatic.com", StringComparison.OrdinalIgnoreCase)) {
        return url;
      }
      string caminho = u.AbsolutePath;
      if (!caminho.StartsWith("/media/")) return url;
      int i = caminho.IndexOf("/v1/", StringComparison.Ordinal);
      // A path such as /media/abc.jpg/v1/fill/w_500/x.jpg is cut back to /media/abc.jpg, and a
      // 128x128 centered fill is then appended.
      if (i > 0) caminho = caminho.Substring(0, i);
      return u.Scheme + "://" + u.Host + caminho.TrimEnd('/') + "/v1/fill/w_" + Lado + ",h_" + Lado + ",al_c,q_85/foto.jpg";
    }

    private static async Task<byte[]> Baixar(string url) {
      HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
      req.Timeout = 15000;
      req.ReadWriteTimeout = 15000;
      req.AllowAutoRedirect = true;
      req.UserAgent = "BriveVo/1.0.23 (CorelDRAW plugin)";
      using (HttpWebResponse resp = (HttpWebResponse)await req.GetResponseAsync()) {
        using (Stream s = resp.GetResponseStream())
        using (MemoryStream m = new MemoryStream()) {
          byte[] buf = new byte[81920];
          int n;
          while ((n = await s.ReadAsync(buf, 0, buf.Length)) > 0) {
            m.Write(buf, 0, n);
            // The 8 MiB limit is checked after each chunk, so the buffer can pass it by up to one
            // chunk before the throw.
            if (m.Length > 8 * 1024 * 1024) throw new InvalidOperationException("imagem grande demais");
          }
          return m.ToArray();
        }
      }
    }

    // Recorta o centro quadrado e desenha em um bitmap 32bppArgb de Lado x Lado.
    internal static byte[] Quadrado128(byte[] bruto) {
      using (MemoryStream ms = new MemoryStream(bruto))
      using (Image o = Image.FromStream(ms))
      using (Bitmap dest = new Bitmap(Lado, Lado, PixelFormat.Format32bppArgb)) {
        int lado = Math.Min(o.Width, o.Height);
        // The crop keeps the centered square. For example, a 300x200 image gives lado 200 and a
        // source rectangle starting at (50, 0).
        Rectangle src = new Rectangle((o.Width - lado) / 2, (o.Height - lado) / 2, lado, lado);
        using (Graphics g = Graphics.FromImage(dest)) {
          g.InterpolationMode = InterpolationMode.HighQualityBicubic;
          g.PixelOffsetMode = PixelOffsetMode.HighQuality;
          g.DrawImage(o, new Rectangle(0, 0, Lado, Lado), src, GraphicsUnit.Pixel);
        }
        using (MemoryStream out_ = new MemoryStream()) {
          dest.Save(out_, ImageFormat.Png);
          return out_.ToArray();
        }
      }
    }

    private static string Inicial(string nome) {
      string n = (nome ?? "").Trim();
      for (int i = 0; i < n.Length; i++) {
        char c = n[i];
        // Returns the first letter or digit in upper case, so "  ana" gives "A"; a name with
        // neither gives null.
        if (char.IsLetterOrDigit(c)) return char.ToUpperInvariant(c).ToString();
      }
      return null;
    }

    // Avatar redondo: inicial sobre um circulo e, por cima, a foto quando houver.
    // CacheOption=OnLoad + CreateOptions=IgnoreImageCache releem o PNG sempre que o Grid for recriado.
    public static string Xaml(double tam, string fg, string bg, bool conectado) {
      if (!conectado) return Icones.Xaml("capacete", tam - 2, fg, bg);
      LerInfo();
      string inicial = Inicial(nomeCache);
      bool temFoto = false;
      // An empty file counts as no photo, and any exception while reading the file leaves temFoto
      // false.
      try { temFoto = !SemImagem && File.Exists(ArqFoto) && new FileInfo(ArqFoto).Length > 0; } catch { }
      if (inicial == null && !temFoto) return Icones.Xaml("capacete", tam - 2, fg, bg);

      string N = Ui.N(tam);
      string xml = "<Grid Width='" + N + "' Height='" + N + "'>";
      if (inicial != null) {
        xml += "<Ellipse Fill='{DynamicResource CorLaranja}'/><TextBlock Text='" + Ui.Esc(inicial)
          + "' Foreground='{DynamicResource CorEscuro}' FontWeight='Bold' FontSize='" + Ui.N(Math.Round(tam * 0.5))
          + "' HorizontalAlignment='Center' VerticalAlignment='Center'/>";
      }
      // The photo ellipse is added after the initials, so it is drawn on top of them.
      if (temFoto) {
        xml += "<Ellipse><Ellipse.Fill><ImageBrush Stretch='UniformToFill'><ImageBrush.ImageSource>"
          + "<BitmapImage UriSource='" + Ui.Esc(new Uri(ArqFoto).AbsoluteUri) + "' CacheOption='OnLoad' CreateOptions='IgnoreImageCache' "
          + "DecodePixelWidth='" + Ui.N(Math.Min((double)Lado, Math.Ceiling(tam * 2))) + "'/>"
          + "</ImageBrush.ImageSource></ImageBrush></Ellipse.Fill></Ellipse>";
      }
      return xml + "</Grid>";
    }
  }
}
