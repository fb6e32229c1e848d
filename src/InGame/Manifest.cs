/*
 * Describes the JSON manifest as System.Text.Json classes: a list of teams, each with an id and
 * its kit files. Any key missing from the JSON keeps its default of an empty list, an empty string
 * or zero.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DorbeNo.InGame;

internal sealed class Manifest
{
    [JsonPropertyName("times")]
    public List<TimeManifest> Times { get; set; } = [];
}

internal sealed class TimeManifest
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("arquivos")]
    public List<Kit> Arquivos { get; set; } = [];
}

internal sealed class Kit
{
    [JsonPropertyName("versao")]
    public int Versao { get; set; }

    /// <summary>
    /// A long rather than an int, so sizes past 2 GB still fit.
    /// </summary>
    [JsonPropertyName("tamanho_bytes")]
    public long TamanhoBytes { get; set; }

    [JsonPropertyName("nome_arquivo")]
    public string NomeArquivo { get; set; } = "";

    [JsonPropertyName("pasta_destino")]
    public string PastaDestino { get; set; } = "";

    [JsonPropertyName("url")]
    public string Url { get; set; } = "";

    [JsonPropertyName("hash")]
    public string Hash { get; set; } = "";
}
