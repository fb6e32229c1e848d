using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace FmKits.Download;

/// <summary>
/// Download of one kit file, checked against the manifest before anything is written.
/// </summary>
public static class Baixador
{
	/// <summary>
	/// Fetches the file and returns its bytes; throws <see cref="InvalidDataException"/> when the size or the SHA-256
	/// (lower-case hex) differs from the manifest's. Where the file goes is the caller's choice.
	/// </summary>
	public static async Task<byte[]> BaixarAsync(HttpClient http, string url, long tamanhoBytes, string hash, CancellationToken token)
	{
		using HttpResponseMessage resposta = await http.GetAsync(url, token).ConfigureAwait(false);
		resposta.EnsureSuccessStatusCode();
		byte[] bytes = await resposta.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);

		if (bytes.Length != tamanhoBytes)
			throw new InvalidDataException($"{url}: {bytes.Length} bytes, the manifest says {tamanhoBytes}");
		if (!Convert.ToHexString(SHA256.HashData(bytes)).Equals(hash, StringComparison.OrdinalIgnoreCase))
			throw new InvalidDataException($"{url}: the hash differs from the manifest's");
		return bytes;
	}
}
