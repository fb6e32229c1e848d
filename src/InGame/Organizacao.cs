using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DorbeNo.Services;
using FmKits.Organizacao;

namespace DorbeNo.InGame;

/// <summary>
/// Quais clubes existem no jogo e em que pasta fica cada um.
///
/// A lista vem pronta do site e fica guardada num cache em disco.
///
/// Só leitura: em caso de erro, o que já foi carregado continua valendo.
/// </summary>
internal static class Organizacao
{
    /// <summary>Endpoint único e público do site.</summary>
    private static string ClubsLiteUrl => Instalador.Site + "clubs-lite";

    /// <summary>Por quanto tempo o cache em disco vale antes de baixar a lista de novo.</summary>
    private static readonly TimeSpan ValidadeCache = TimeSpan.FromDays(7);

    /// <summary>Cache em disco, do lado do plugin.</summary>
    private static string ArquivoCache => Path.Combine(Instalador.PastaPrograma, "clubs-lite-plugin.json");

    /// <summary>Só um carregamento por vez.</summary>
    private static readonly SemaphoreSlim Trava = new(1, 1);

    private static PastasDosClubes? _pastas;

    /// <summary>Mapa pronto, ou null se ainda não carregou.</summary>
    public static PastasDosClubes? Pastas => _pastas;

    /// <summary>Já tem a lista nas mãos e não precisa esperar rede.</summary>
    public static bool Carregada => _pastas != null;

    /// <summary>
    /// Garante que o mapa existe. Só baixa se não houver cache em disco ainda válido.
    /// </summary>
    /// <returns>True se a lista está carregada; false se nem o cache nem o site deram certo.</returns>
    public static async Task<bool> CarregarAsync(HttpClient http)
    {
        // Fast path without the lock: once the map is set it is never cleared, so a non-null value
        // means done.
        if (_pastas != null)
        {
            return true;
        }

        await Trava.WaitAsync();
        try
        {
            // Checked again under the lock, because another caller may have finished loading while
            // this one waited.
            if (_pastas != null)
            {
                return true;
            }

            string arquivo = ArquivoCache;

            // Cache do disco primeiro, enquanto não vencer.
            if (File.Exists(arquivo) && DateTime.UtcNow - File.GetLastWriteTimeUtc(arquivo) < ValidadeCache)
            {
                // A corrupt or unreadable cache only logs and falls through to the network
                // download below.
                try
                {
                    byte[] bruto = await File.ReadAllBytesAsync(arquivo);
                    _pastas = new PastasDosClubes(Montar(bruto));
                    return true;
                }
                catch (Exception erro)
                {
                    Plugin.Registro.LogWarning($"cache da lista inválido, baixando de novo: {erro.Message}");
                }
            }

            // Sem cache válido: tem que esperar a rede.
            try
            {
                byte[] baixado = await http.GetByteArrayAsync(ClubsLiteUrl);
                // The map is built before the file is written, so a response that fails to parse
                // never replaces the cache on disk.
                _pastas = new PastasDosClubes(Montar(baixado));
                await File.WriteAllBytesAsync(arquivo, baixado);
                return true;
            }
            catch (Exception erro)
            {
                Plugin.Registro.LogWarning($"falha ao carregar a lista dos clubes: {erro.Message}");
                // A failure here still reports true if a map was loaded earlier; with no map yet
                // it reports false.
                return _pastas != null;
            }
        }
        finally
        {
            Trava.Release();
        }
    }

    /// <summary>
    /// Lê o JSON do site ("paises" e "clubes") e junta as seleções que vêm embutidas no plugin.
    /// </summary>
    private static Dictionary<string, Clube> Montar(byte[] json)
    {
        using JsonDocument documento = JsonDocument.Parse(json);

        var paises = new List<string>();
        foreach (JsonElement pais in documento.RootElement.GetProperty("paises").EnumerateArray())
        {
            // A null entry becomes an empty string so the positions of later countries stay
            // aligned with the indices in "clubes".
            paises.Add(pais.GetString() ?? "");
        }

        var clubes = new Dictionary<string, Clube>();
        foreach (JsonProperty clube in documento.RootElement.GetProperty("clubes").EnumerateObject())
        {
            JsonElement dados = clube.Value;
            // Each club is an array with the name at position 0 and the country index at position
            // 1; shorter entries are skipped.
            if (dados.GetArrayLength() < 2)
            {
                continue;
            }

            int indice = dados[1].GetInt32();
            // An index outside the country list gives an empty country instead of throwing.
            string pais = indice >= 0 && indice < paises.Count ? paises[indice] : "";
            clubes[clube.Name] = new Clube
            {
                PaisIngles = PaisesData.Lista.TryGetValue(pais, out var traducao) ? traducao.NomeIngles : pais,
                Nome = dados[0].GetString() ?? "",
            };
        }

        foreach ((string id, string nome) in Selecoes())
        {
            // A club id from the site wins over a national team with the same id.
            if (!clubes.ContainsKey(id))
            {
                clubes[id] = new Clube { PaisIngles = nome, Nome = nome, Selecao = true };
            }
        }
        return clubes;
    }

    /// <summary>Seleções nacionais do recurso embutido: id e nome.</summary>
    private static IEnumerable<(string, string)> Selecoes()
    {
        using Stream? recurso = Assembly.GetExecutingAssembly().GetManifestResourceStream("DorbeNo.InGame.nations.json");
        // Without the embedded resource, no national teams are added and the club list is used
        // alone.
        if (recurso == null)
        {
            yield break;
        }

        using JsonDocument documento = JsonDocument.Parse(recurso);
        foreach (JsonProperty selecao in documento.RootElement.EnumerateObject())
        {
            if (selecao.Value.GetArrayLength() > 0)
            {
                // The name is the first array item, with the id as a fallback when that item is
                // null.
                yield return (selecao.Name, selecao.Value[0].GetString() ?? selecao.Name);
            }
        }
    }
}
