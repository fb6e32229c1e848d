using System.Collections.Generic;

namespace DorbeNo.InGame;

/// <summary>
/// Estado que o clique numa só passada monta, e que a etapa de gravar consome.
/// </summary>
internal sealed class Plano
{
    /// <summary>
    /// Folder the pending kits are written into; set by the planning pass, read by the write step.
    /// </summary>
    public string PastaKits { get; set; }

    /// <summary>Clubes que entraram, ainda que todos os kits deles já estivessem em dia.</summary>
    public int ClubesComKits { get; set; }

    public int ClubesPendentes { get; set; }

    /// <summary>Bytes a baixar.</summary>
    public long Bytes { get; set; }

    public int Movidos { get; set; }

    public List<(Kit Kit, string Dono)> Pendentes { get; } = [];

    public List<Kit> EmDia { get; } = [];

    /// <summary>
    /// Set when planning ends early; the write step then has nothing to do and only reports this.
    /// </summary>
    public Resultado? Resultado { get; set; }

    /// <summary>
    /// Early-exit plan: only the outcome is filled, every count stays zero and both lists empty.
    /// </summary>
    public static Plano ComResultado(Resultado r) => new() { Resultado = r };
}

internal sealed class Resultado
{
    public TipoResultado Tipo { get; }
    public string Mensagem { get; }
    /// <summary>
    /// Only value left settable, so the write step can fill it in after the outcome is built.
    /// </summary>
    public int KitsGravados { get; set; }

    /// <summary>
    /// Private so every outcome goes through Ok, Aviso or Erro and always carries a kind.
    /// </summary>
    Resultado(TipoResultado tipo, string mensagem)
    {
        Tipo = tipo;
        Mensagem = mensagem;
    }

    public static Resultado Ok(string m) => new(TipoResultado.Ok, m);
    public static Resultado Aviso(string m) => new(TipoResultado.Aviso, m);
    public static Resultado Erro(string m) => new(TipoResultado.Erro, m);
}
