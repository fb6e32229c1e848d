using System.IO;

namespace FmKits.Organizacao;

/// <summary>
/// Keeping replaced files: if the user deleted something (file / folder) of a Kit in the game, the next
/// update of that Kit brings the previous file back via <c>GarantirArquivo</c> (overwrite, without asking).
/// To avoid losing that content, keep the file in <c>Leftovers</c> before overwriting it or removing it.
/// The same happens when <c>config.xml</c> is generated for a path that already has one, and the old one gets overwritten.
/// They are set aside, not deleted -- they can always be recovered.
/// </summary>
public static class Sobras
{
	/// <summary>
	/// Moves a file to <c>&lt;Pasta de Kits&gt;/Leftovers/Replaced/&lt;path relative to the Kits folder&gt;/&lt;name&gt;</c>
	/// (the relative path is kept only if the file lives under the Kits folder), taking out a free name, If another
	/// one already exists there. Returns the path it was moved to, or <c>null</c> if the file did not exist.
	/// </summary>
	public static string? GuardarSubstituido(string pastaKits, string caminhoAtual)
	{
		// A missing file returns null without moving or logging anything.
		if (!File.Exists(caminhoAtual)) return null;

		// The full path lets relative inputs be compared with the Kits folder and always yields a
		// parent folder.
		string pastaOriginal = Path.GetDirectoryName(Path.GetFullPath(caminhoAtual))!;
		// files keep their original folder structure under Leftovers\Replaced; files outside the Kits folder go directly to Leftovers\Replaced
		string relativa = Layout.Dentro(pastaOriginal, pastaKits) ? Path.GetRelativePath(pastaKits, pastaOriginal) : "";

		// With kits folder C:\K and file C:\K\A\b.png, relativa is "A" and the file lands in
		// C:\K\Leftovers\Replaced\A\b.png; an empty relativa leaves Replaced itself as the folder.
		string destinoBase = Path.Combine(Layout.PastaLeftovers(pastaKits), "Replaced", relativa);
		string destino = Layout.CaminhoLivre(destinoBase, Path.GetFileName(caminhoAtual));

		// The destination folder has to exist before File.Move, or the move throws
		// DirectoryNotFoundException.
		LogOperacoes.CriarPasta(Path.GetDirectoryName(destino));
		// File.Move does not overwrite, so the target must be a name that is not yet taken;
		// CaminhoLivre supplies it and the existing copy stays untouched.
		File.Move(caminhoAtual, destino);
		LogOperacoes.Log($"  moved (replaced by a newer version): {caminhoAtual} -> {destino}");
		return destino;
	}

	/// <summary>
	/// Keeps old config.xml files before they are replaced by the new config.xml.
	///
	/// When the file lies under a Graphics folder, the old XML goes to
	/// <c>Leftovers/Old XML/&lt;path relative to the Graphics folder&gt;</c> as <c>config.old.xml</c>.
	/// </summary>
	public static string? GuardarXmlAntigo(string caminhoXml)
	{
		if (!File.Exists(caminhoXml)) return null;

		string pastaArquivo = Path.GetDirectoryName(Path.GetFullPath(caminhoXml))!;
		string? pastaGraphics = Layout.AcharGraphics(pastaArquivo);

		string destino;
		if (pastaGraphics != null)
		{
			string pastaKits = Layout.PastaKits(pastaGraphics);
			// A file directly inside Graphics gives ".", so it goes straight into Old XML.
			string relativa = Path.GetRelativePath(pastaGraphics, pastaArquivo);
			string destinoBase = Path.Combine(Layout.PastaLeftovers(pastaKits), "Old XML", relativa);
			destino = Layout.CaminhoLivre(destinoBase, "config.old.xml");
		}
		else
		{
			// Safe fallback: keep it next to the file, still named config.old.xml.
			destino = Layout.CaminhoLivre(pastaArquivo, "config.old.xml");
		}

		LogOperacoes.CriarPasta(Path.GetDirectoryName(destino));
		File.Move(caminhoXml, destino);
		LogOperacoes.Log($"  moved (config.xml about to be replaced): {caminhoXml} -> {destino}");
		return destino;
	}
}
