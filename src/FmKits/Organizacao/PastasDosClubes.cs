using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FmKits.Organizacao;

/// <summary>
/// In which folder under the Kits folder each club's kits go: <c>&lt;country&gt;/&lt;club&gt;</c>.
/// </summary>
public sealed class PastasDosClubes
{
	private static readonly char[] Proibidos = "<>:\"/\\|?*".Concat(Enumerable.Range(0, 32).Select(c => (char)c)).ToArray();

	private readonly Dictionary<string, Clube> _clubes;

	public PastasDosClubes(Dictionary<string, Clube> clubes) => _clubes = clubes;

	/// <summary>
	/// The club's folder relative to the Kits folder; a club with no country gets its name alone, and an id missing
	/// from the list gets a folder named by the id.
	/// </summary>
	public string Pasta(string id)
	{
		if (!_clubes.TryGetValue(id, out Clube? clube)) return Limpar(id);
		if (string.IsNullOrEmpty(clube.PaisIngles)) return Limpar(clube.Nome);
		return Path.Combine(Limpar(clube.PaisIngles), Limpar(clube.Nome));
	}

	/// <summary>
	/// Characters that Windows forbids in a file name become <c>_</c>.
	/// </summary>
	private static string Limpar(string nome) => string.Join("_", nome.Split(Proibidos));
}
