using System;
using System.IO;

namespace FmKits.Organizacao;

/// <summary>
/// Log of the file operations (folders created, files moved or written), one line each after the date and time.
/// </summary>
public static class LogOperacoes
{
	private static readonly object Trava = new();

	/// <summary>
	/// The log file, <c>&lt;Kits folder&gt;/Leftovers/operations.log</c>; set before anything is moved or written.
	/// While it is <c>null</c> nothing is logged.
	/// </summary>
	public static string? Arquivo { get; set; }

	public static void Log(string linha)
	{
		string? arquivo = Arquivo;
		if (arquivo == null) return;
		lock (Trava)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(arquivo)!);
			File.AppendAllText(arquivo, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {linha}{Environment.NewLine}");
		}
	}

	/// <summary>
	/// Creates the folder when it is missing, and logs it when it did.
	/// </summary>
	public static void CriarPasta(string? pasta)
	{
		if (string.IsNullOrEmpty(pasta) || Directory.Exists(pasta)) return;
		Directory.CreateDirectory(pasta);
		Log($"  created folder: {pasta}");
	}
}
