using System;
using System.IO;

namespace FmKits.Organizacao;

/// <summary>
/// Where things lie inside the game's graphics folder.
/// </summary>
public static class Layout
{
	/// <summary>
	/// True when <paramref name="pasta"/> is <paramref name="raiz"/> itself or lies under it; <c>C:\K2</c> is not inside <c>C:\K</c>.
	/// </summary>
	public static bool Dentro(string pasta, string raiz)
	{
		string p = Path.TrimEndingDirectorySeparator(Path.GetFullPath(pasta));
		string r = Path.TrimEndingDirectorySeparator(Path.GetFullPath(raiz));
		return p.Equals(r, StringComparison.OrdinalIgnoreCase)
			|| p.StartsWith(r + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// <c>&lt;Kits folder&gt;/Leftovers</c>, where replaced and old files are set aside.
	/// </summary>
	public static string PastaLeftovers(string pastaKits) => Path.Combine(pastaKits, "Leftovers");

	/// <summary>
	/// <c>pasta/nome</c> when nothing stands there yet, else the first free <c>name (2).ext</c>, <c>name (3).ext</c>, ...
	/// </summary>
	public static string CaminhoLivre(string pasta, string nome)
	{
		string caminho = Path.Combine(pasta, nome);
		for (int n = 2; File.Exists(caminho) || Directory.Exists(caminho); n++)
			caminho = Path.Combine(pasta, $"{Path.GetFileNameWithoutExtension(nome)} ({n}){Path.GetExtension(nome)}");
		return caminho;
	}

	/// <summary>
	/// The nearest folder named <c>graphics</c> (any case), the folder itself or a parent; <c>null</c> when there is none.
	/// </summary>
	public static string? AcharGraphics(string pasta)
	{
		for (DirectoryInfo? atual = new(Path.GetFullPath(pasta)); atual != null; atual = atual.Parent)
			if (atual.Name.Equals("graphics", StringComparison.OrdinalIgnoreCase)) return atual.FullName;
		return null;
	}

	/// <summary>
	/// The game's Kits folder inside its graphics folder.
	/// </summary>
	public static string PastaKits(string pastaGraphics) => Path.Combine(pastaGraphics, "kits");
}
