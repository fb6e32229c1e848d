using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FmKits.Download;
using FmKits.Organizacao;

namespace DorbeNo.InGame;

/// <summary>
/// Baixa os kits do site e grava cada um na pasta do seu clube.
///
/// Primeiro monta o plano (o que falta, o que já está em dia, o que só precisa mudar de pasta);
/// depois grava os pendentes, um por um.
/// </summary>
internal static class Instalador
{
    private const string SiteProducao = "https://api.dorbeno.example/";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(2) };

    /// <summary>A pasta do plugin, onde fica a DLL.</summary>
    public static string PastaPrograma => Path.GetDirectoryName(typeof(Instalador).Assembly.Location)!;

    /// <summary>Pasta de kits usada pelo último plano ou instalação; os botões a passam para a recarga.</summary>
    public static volatile string? UltimaPastaKits;

    /// <summary>O site; só aceita o de teste se ele estiver nesta máquina.</summary>
    internal static string Site
    {
        get
        {
            string? teste = Environment.GetEnvironmentVariable("DORBENO_API_BASE");
            if (!string.IsNullOrWhiteSpace(teste) && teste.StartsWith("http://127.0.0.1:", StringComparison.Ordinal))
            {
                return teste.EndsWith("/") ? teste : teste + "/";
            }

            return SiteProducao;
        }
    }

    /// <summary>
    /// Monta o plano: o que baixar, o que já está em dia e o que só muda de pasta (esse é movido aqui mesmo).
    /// </summary>
    public static async Task<Plano> PrepararAsync(List<string> ids, Formato formato)
    {
        Textos t = Textos.Atual;
        try
        {
            string? pastaKits = AcharPastaKits();
            if (pastaKits == null)
            {
                return Plano.ComResultado(Resultado.Erro(t.PastaNaoEncontrada));
            }
            UltimaPastaKits = pastaKits;
            LogOperacoes.Arquivo = Path.Combine(Layout.PastaLeftovers(pastaKits), "operations.log");

            if (!await Organizacao.CarregarAsync(Http))
            {
                return Plano.ComResultado(Resultado.Erro(t.SemListaClubes));
            }

            Manifest manifest;
            try
            {
                manifest = JsonSerializer.Deserialize<Manifest>(await Http.GetByteArrayAsync(Site + "mods.json")) ?? new Manifest();
            }
            catch (Exception erro) when (erro is HttpRequestException or TaskCanceledException)
            {
                Plugin.Registro.LogWarning($"sem resposta do site: {erro.Message}");
                return Plano.ComResultado(Resultado.Erro(t.SemConexao));
            }

            var plano = new Plano { PastaKits = pastaKits };
            Dictionary<string, List<string>>? soltos = null;
            foreach (string id in ids)
            {
                List<Kit> kits = manifest.Times.Where(time => time.Id == id).SelectMany(time => time.Arquivos).Where(kit => DoFormato(kit, formato)).ToList();
                if (kits.Count == 0)
                {
                    continue;
                }
                plano.ClubesComKits++;

                bool pendente = false;
                foreach (Kit kit in kits)
                {
                    string destino = Destino(pastaKits, id, kit);
                    if (MesmoArquivo(destino, kit))
                    {
                        plano.EmDia.Add(kit);
                        continue;
                    }

                    // O mesmo arquivo já pode estar noutra pasta (de antes da organização por clube).
                    soltos ??= ArquivosNaPasta(pastaKits);
                    string? achado = soltos.GetValueOrDefault(kit.NomeArquivo.ToLowerInvariant())?.FirstOrDefault(a => a != destino && MesmoArquivo(a, kit));
                    if (achado != null)
                    {
                        Liberar(pastaKits, destino);
                        LogOperacoes.CriarPasta(Path.GetDirectoryName(destino));
                        File.Move(achado, destino);
                        LogOperacoes.Log($"  moved (sorted into the club folder): {achado} -> {destino}");
                        soltos[kit.NomeArquivo.ToLowerInvariant()].Remove(achado);
                        plano.Movidos++;
                        plano.EmDia.Add(kit);
                        continue;
                    }

                    plano.Pendentes.Add((kit, id));
                    plano.Bytes += kit.TamanhoBytes;
                    pendente = true;
                }
                if (pendente)
                {
                    plano.ClubesPendentes++;
                }
            }

            if (plano.ClubesComKits == 0)
            {
                plano.Resultado = Resultado.Aviso(ids.Count == 1 ? t.ClubeSemKits : t.NenhumClubeComKits);
            }
            else if (plano.Pendentes.Count == 0)
            {
                plano.Resultado = Resultado.Ok(plano.Movidos > 0 ? t.Organizados : t.JaAtualizados);
            }
            Plugin.Registro.LogInfo($"plano: {plano.ClubesComKits} clubes com kits, {plano.Pendentes.Count} kits a baixar, {plano.EmDia.Count} em dia, {plano.Movidos} movidos");
            return plano;
        }
        catch (Exception erro)
        {
            Plugin.Registro.LogError($"erro ao preparar: {erro}");
            return Plano.ComResultado(Resultado.Erro(t.ErroPreparar));
        }
    }

    /// <summary>
    /// Baixa e grava os kits pendentes do plano, um por um; o cancelamento vale antes do próximo kit.
    /// </summary>
    public static async Task<Resultado> ExecutarAsync(Plano plano, Action<string> progresso, CancellationToken token)
    {
        if (plano.Resultado != null)
        {
            return plano.Resultado;
        }

        Textos t = Textos.Atual;
        int total = plano.Pendentes.Count;
        int gravados = 0;
        int falhas = 0;
        bool algum3D = false;
        Resultado resultado;
        try
        {
            for (int i = 0; i < total && !token.IsCancellationRequested; i++)
            {
                progresso(string.Format(t.Baixando, i + 1, total));
                (Kit kit, string dono) = plano.Pendentes[i];
                try
                {
                    byte[] bytes = await Baixador.BaixarAsync(Http, kit.Url, kit.TamanhoBytes, kit.Hash, token);
                    string destino = Destino(plano.PastaKits, dono, kit);
                    Liberar(plano.PastaKits, destino);
                    LogOperacoes.CriarPasta(Path.GetDirectoryName(destino));
                    await File.WriteAllBytesAsync(destino, bytes);
                    LogOperacoes.Log($"  written: {destino}");
                    gravados++;
                    algum3D |= Eh3D(kit);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception erro)
                {
                    falhas++;
                    Plugin.Registro.LogWarning($"kit {kit.NomeArquivo} do clube {dono} falhou: {erro.Message}");
                }
            }

            resultado = token.IsCancellationRequested && gravados + falhas < total ? Resultado.Aviso(string.Format(t.Cancelado, t.KitsInstalados(gravados)))
                      : falhas > 0 ? Resultado.Aviso(string.Format(t.Falharam, falhas, total))
                      : Resultado.Ok(t.KitsInstalados(gravados));
        }
        catch (Exception erro)
        {
            Plugin.Registro.LogError($"erro ao instalar: {erro}");
            resultado = Resultado.Erro(t.ErroInstalar);
        }

        // O Kits 3D só enxerga os kits novos depois de refazer o índice dele.
        if (algum3D)
        {
            await Task.Run(IntegracaoKits3D.ReconstruirIndice);
        }
        resultado.KitsGravados = gravados;
        Plugin.Registro.LogInfo($"instalacao: {gravados} de {total} kits gravados");
        return resultado;
    }

    /// <summary>
    /// O botão do clube: planeja e já grava, sem pedir confirmação.
    /// </summary>
    public static async Task<Resultado> InstalarClubeAsync(string id, Formato formato, Action<string> progresso)
    {
        Plano plano = await PrepararAsync([id], formato);
        if (plano.Resultado != null)
        {
            // Kits só movidos também pedem a recarga dos gráficos.
            plano.Resultado.KitsGravados = plano.Movidos;
            return plano.Resultado;
        }
        return await ExecutarAsync(plano, progresso, CancellationToken.None);
    }

    /// <summary>Documentos/Sports Interactive/Football Manager 26/graphics/kits, criada se o graphics existir.</summary>
    private static string? AcharPastaKits()
    {
        string documentos = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        string graphics = Path.Combine(documentos, "Sports Interactive", "Football Manager 26", "graphics");
        if (string.IsNullOrEmpty(documentos) || !Directory.Exists(graphics))
        {
            Plugin.Registro.LogWarning($"pasta graphics do jogo nao encontrada: {graphics}");
            return null;
        }
        string pastaKits = Layout.PastaKits(graphics);
        Directory.CreateDirectory(pastaKits);
        return pastaKits;
    }

    private static string Destino(string pastaKits, string id, Kit kit) =>
        Path.Combine(pastaKits, Organizacao.Pastas!.Pasta(id), kit.PastaDestino.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar), kit.NomeArquivo);

    private static bool Eh3D(Kit kit) =>
        kit.PastaDestino.Split('/', '\\')[0].Equals("3D", StringComparison.OrdinalIgnoreCase);

    private static bool DoFormato(Kit kit, Formato formato) =>
        formato == Formato.Ambos || (formato == Formato.Kits3D) == Eh3D(kit);

    /// <summary>O arquivo existe com o tamanho e o hash do kit.</summary>
    private static bool MesmoArquivo(string caminho, Kit kit)
    {
        var info = new FileInfo(caminho);
        return info.Exists && info.Length == kit.TamanhoBytes
            && Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(caminho))).Equals(kit.Hash, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Os arquivos da pasta de kits por nome, menos os guardados em Leftovers.</summary>
    private static Dictionary<string, List<string>> ArquivosNaPasta(string pastaKits)
    {
        string sobras = Layout.PastaLeftovers(pastaKits);
        return Directory.EnumerateFiles(pastaKits, "*", SearchOption.AllDirectories)
            .Where(arquivo => !Layout.Dentro(Path.GetDirectoryName(arquivo)!, sobras))
            .GroupBy(arquivo => Path.GetFileName(arquivo).ToLowerInvariant())
            .ToDictionary(grupo => grupo.Key, grupo => grupo.ToList());
    }

    /// <summary>O que já está no lugar do kit vai para Leftovers antes de ser substituído.</summary>
    private static void Liberar(string pastaKits, string destino)
    {
        if (Path.GetFileName(destino).Equals("config.xml", StringComparison.OrdinalIgnoreCase))
        {
            Sobras.GuardarXmlAntigo(destino);
        }
        else
        {
            Sobras.GuardarSubstituido(pastaKits, destino);
        }
    }
}
