// Stand-in for the kits site (club list, manifest, kit files) and the plug-in's update site (latest.json and its zip).
// It serves a data folder on 127.0.0.1 and computes every answer from the files in it:
//   clubs-lite.json                 GET /clubs-lite
//   kits/<club id>/<folder>/<file>  GET /mods.json (the manifest) and GET /files/<club id>/<folder>/<file>
//   plugin/<name>                   GET /plugin/<name>
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;

namespace KitsHub;

public sealed class Servidor : IDisposable
{
    private readonly HttpListener _ouvinte = new();
    private readonly string _pasta;

    private Servidor(string pasta, int porta)
    {
        _pasta = Path.GetFullPath(pasta);
        Endereco = $"http://127.0.0.1:{porta}/";
        _ouvinte.Prefixes.Add(Endereco);
    }

    public string Endereco { get; }

    /// <summary>Starts serving the data folder on 127.0.0.1 at the port.</summary>
    public static Servidor Iniciar(string pasta, int porta)
    {
        var servidor = new Servidor(pasta, porta);
        servidor._ouvinte.Start();
        _ = servidor.AtenderAsync();
        return servidor;
    }

    public void Dispose() => _ouvinte.Close();

    private async Task AtenderAsync()
    {
        while (_ouvinte.IsListening)
        {
            HttpListenerContext contexto;
            try { contexto = await _ouvinte.GetContextAsync(); }
            catch (Exception) when (!_ouvinte.IsListening) { return; }
            _ = Task.Run(() => Responder(contexto));
        }
    }

    private void Responder(HttpListenerContext contexto)
    {
        using HttpListenerResponse resposta = contexto.Response;
        string caminho = Uri.UnescapeDataString(contexto.Request.Url!.AbsolutePath);
        byte[]? corpo = caminho switch
        {
            "/clubs-lite" => Ler("clubs-lite.json"),
            "/mods.json" => Manifesto(),
            _ when caminho.StartsWith("/files/") => Ler(Path.Combine("kits", caminho["/files/".Length..])),
            _ when caminho.StartsWith("/plugin/") => Ler(Path.Combine("plugin", caminho["/plugin/".Length..])),
            _ => null,
        };
        resposta.StatusCode = corpo == null ? 404 : 200;
        if (corpo != null)
            resposta.OutputStream.Write(corpo);
    }

    /// <summary>A file of the data folder; null when missing or outside it.</summary>
    private byte[]? Ler(string relativo)
    {
        string arquivo = Path.GetFullPath(Path.Combine(_pasta, relativo));
        return arquivo.StartsWith(_pasta + Path.DirectorySeparatorChar) && File.Exists(arquivo) ? File.ReadAllBytes(arquivo) : null;
    }

    /// <summary>The manifest: one entry a club folder under kits/, one file entry a file in it.</summary>
    private byte[] Manifesto()
    {
        string kits = Path.Combine(_pasta, "kits");
        var times = !Directory.Exists(kits) ? [] : Directory.GetDirectories(kits).Order().Select(clube => new
        {
            id = Path.GetFileName(clube),
            arquivos = Directory.GetFiles(clube, "*", SearchOption.AllDirectories).Order().Select(arquivo =>
            {
                string relativo = Path.GetRelativePath(clube, arquivo).Replace('\\', '/');
                byte[] bytes = File.ReadAllBytes(arquivo);
                return new
                {
                    versao = int.Parse(File.GetLastWriteTime(arquivo).ToString("yyyyMMdd")),
                    tamanho_bytes = bytes.LongLength,
                    nome_arquivo = Path.GetFileName(arquivo),
                    pasta_destino = Path.GetDirectoryName(relativo)!.Replace('\\', '/'),
                    url = $"{Endereco}files/{Path.GetFileName(clube)}/{relativo}",
                    hash = Convert.ToHexStringLower(SHA256.HashData(bytes)),
                };
            }).ToList(),
        }).ToList();
        return JsonSerializer.SerializeToUtf8Bytes(new { times });
    }
}
