namespace FmKits.Organizacao;

/// <summary>
/// A club of the game's club list, or a national team.
/// </summary>
public sealed class Clube
{
	/// <summary>The club's country in English; for a national team, its own name.</summary>
	public string PaisIngles { get; set; } = "";

	public string Nome { get; set; } = "";

	public bool Selecao { get; set; }
}
