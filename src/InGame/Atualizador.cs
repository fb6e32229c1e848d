using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BepInEx.Logging;

namespace DorbeNo.InGame
{
    /// <summary>
    /// Atualiza o plugin sozinho.
    /// </summary>
    /// <remarks>
    /// Roda uma vez na abertura do jogo e instala na próxima. Se a internet falhar,
    /// o jogo segue com o plugin que já estava na pasta.
    ///
    /// DLL baixada da internet é carregada pelo jogo como se fosse sua. Por isso o
    /// arquivo vem assinado, e a chave que confere essa assinatura fica aqui no código.
    /// A de cá confere e não assina.
    /// </remarks>
    internal static class Atualizador
    {
        /// <summary>
        /// This is the first field of the signed text, so changing it makes every published
        /// signature fail.
        /// </summary>
        public const string NomeAssinatura = "DorbeNoPlugin";

        private const string BaseProducao = "https://download.example/plugin/";
        private const string PastaNoZip = "DorbeNo/";
        /// <summary>
        /// 50 * 1024 * 1024 = 52,428,800 bytes. The L keeps the product in long.
        /// </summary>
        private const long TamanhoMaximoBytes = 50L * 1024 * 1024;

        /// <summary>Chaves que podem ter assinado o pacote. Várias para a troca não deixar ninguém preso.</summary>
        private static readonly string[] ChavesPublicas = {
            "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEqZOJEPVDSjdi7ISXl/XesW78Y/LSVbK4n1b6Ak8Dhdc9Ob+QMSG1GBTWu4i60g+Nd2xGYAuGjqs4r57acIN6ew==",
        };

        /// <summary>
        /// Exactly 64 lowercase hex digits, which is a 32-byte SHA-256.
        /// </summary>
        private static readonly Regex ShaRegex = new("^[0-9a-f]{64}$");

        private static readonly HttpClient Http = CriarCliente();

        private static string Pasta => Path.GetDirectoryName(typeof(Atualizador).Assembly.Location);

        private static string Base
        {
            get
            {
                var teste = Environment.GetEnvironmentVariable("DORBENO_PLUGIN_UPDATE_BASE");
                // Any value that is not a loopback address falls back to the production base.
                if (!string.IsNullOrWhiteSpace(teste) && teste.StartsWith("http://127.0.0.1:", StringComparison.Ordinal))
                {
                    // The trailing slash is needed because "latest.json" is appended to this value
                    // and Url is prefix-checked against it.
                    return teste.EndsWith("/") ? teste : teste + "/";
                }

                return BaseProducao;
            }
        }

        private static HttpClient CriarCliente()
        {
            var http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("DorbeNoPlugin/" + Plugin.Versao);
            return http;
        }

        /// <summary>Gravada depois da instalação.</summary>
        public static volatile string Instalada;

        /// <summary>Começa a verificar e sai, o jogo não espera pela rede.</summary>
        public static void Iniciar()
        {
            LimparSobras();
            // The task is discarded. Every failure after the delay is caught inside and only
            // logged.
            _ = VerificarEInstalarAsync();
        }

        private static async Task VerificarEInstalarAsync()
        {
            await Task.Delay(TimeSpan.FromSeconds(20)).ConfigureAwait(false);

            try
            {
                var info = await VerificarAsync();
                if (info == null)
                {
                    return;
                }

                Plugin.Registro.LogInfo($"atualizacao do plugin: baixando {info.Versao}");
                Instalar(await BaixarAsync(info));
                // This is set only after Instalar returns without throwing.
                Instalada = info.Versao;
                Plugin.Registro.LogInfo($"atualizacao do plugin: {info.Versao} instalada, vale quando o FM reiniciar");
            }
            catch (Exception ex)
            {
                Plugin.Registro.LogWarning($"atualizacao do plugin nao foi feita: {ex.Message}");
            }
        }

        /// <summary>Só devolve a versão se ela for mesmo mais nova e completa.</summary>
        private static async Task<Info> VerificarAsync()
        {
            using var resp = await Http.GetAsync(Base + "latest.json").ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
            {
                // Any non-success status counts as "no update".
                return null; // nenhuma versão nova ainda, o caso mais comum
            }

            var txt = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            var info = JsonSerializer.Deserialize<Info>(txt);
            // Version compares numerically per component, so "1.10" is newer than "1.9". If the
            // current version does not parse, no update is ever offered.
            if (info == null
                || !Version.TryParse(info.Versao, out var nova)
                || !Version.TryParse(Plugin.Versao, out var atual)
                || nova <= atual)
            {
                return null;
            }

            var motivo = MotivoInvalida(info);
            if (motivo != null)
            {
                Plugin.Registro.LogWarning($"atualizacao {info.Versao} ignorada: {motivo}");
                return null;
            }

            return info;
        }

        private static string MotivoInvalida(Info info)
        {
            // The hash is normalized in place before anything else, because both the signed text
            // and the comparison after download use this lowercase form.
            info.Sha256 = info.Sha256.Trim().ToLowerInvariant();

            if (!ShaRegex.IsMatch(info.Sha256))
            {
                return "sha256 invalido";
            }

            // The download URL must sit under the same base as latest.json. That base ends in "/"
            // so a prefix cannot stop partway through a folder name.
            if (!Uri.TryCreate(info.Url, UriKind.Absolute, out var uri) || !info.Url.StartsWith(Base, StringComparison.Ordinal))
            {
                return "endereco inesperado";
            }

            // Plain http is accepted only when the base is the loopback override.
            if (uri.Scheme != Uri.UriSchemeHttps && !Base.StartsWith("http://127.0.0.1", StringComparison.Ordinal))
            {
                return "nao e https";
            }

            if (info.TamanhoBytes <= 0 || info.TamanhoBytes > TamanhoMaximoBytes)
            {
                return "tamanho inesperado";
            }

            if (!AssinaturaValida(info))
            {
                return "assinatura nao confere";
            }

            return null;
        }

        private static bool AssinaturaValida(Info info)
        {
            byte[] assinatura;
            try
            {
                assinatura = Convert.FromBase64String(info.Assinatura.Trim());
            }
            catch (FormatException)
            {
                return false;
            }

            // The signed text is "DorbeNoPlugin|<versao>|<sha256>", for example
            // "DorbeNoPlugin|1.2.0|" followed by the 64 lowercase hex digits. The version is used
            // exactly as written in the JSON, so "1.2" and "1.2.0" need different signatures.
            var conteudo = Encoding.UTF8.GetBytes($"{NomeAssinatura}|{info.Versao}|{info.Sha256}");

            // Any one key that verifies is enough. A malformed key entry is skipped instead of
            // rejecting the whole update.
            foreach (var chave in ChavesPublicas)
            {
                try
                {
                    using var ecdsa = ECDsa.Create();
                    ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(chave), out _);
                    // The signature must be the raw r||s concatenation (IEEE P1363), not DER, or
                    // it never verifies.
                    if (ecdsa.VerifyData(conteudo, assinatura, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
                    {
                        return true;
                    }
                }
                catch (CryptographicException)
                {
                    // chave que nao bate com esta assinatura
                }
                catch (FormatException)
                {
                    // nunca deve acontecer, mas nao pode derrubar o plugin por isso
                }
            }

            return false;
        }

        /// <summary>A internet é do jogador, não do nosso bolso, por isso o limite de tamanho.</summary>
        private static async Task<byte[]> BaixarAsync(Info info)
        {
            // Reading only the headers first lets Content-Length be checked before the body
            // arrives. Without that header the full body is read, and the size is judged
            // afterwards.
            using var resp = await Http.GetAsync(info.Url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            resp.EnsureSuccessStatusCode();

            if (resp.Content.Headers.ContentLength is { } tamanho && tamanho > TamanhoMaximoBytes)
            {
                throw new InvalidDataException("o download e maior que o esperado");
            }

            var bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var sha = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

            // Both the length and the hash must match the signed manifest, because only the hash
            // is covered by the signature.
            if (bytes.Length != info.TamanhoBytes || sha != info.Sha256)
            {
                throw new InvalidDataException("o arquivo baixado nao confere com o checksum publicado");
            }

            return bytes;
        }

        /// <summary>
        /// Aceita só as DLLs que estão dentro da pasta DorbeNo do zip. Se a troca
        /// falhar no meio, as antigas voltam para o lugar.
        /// </summary>
        private static void Instalar(byte[] zip)
        {
            var pasta = Pasta;
            var prontos = new System.Collections.Generic.List<string>(); // .new já na pasta

            using (var arq = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
            {
                foreach (var entrada in arq.Entries)
                {
                    var caminho = entrada.FullName.Replace('\\', '/');
                    if (!caminho.StartsWith(PastaNoZip, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var nome = caminho.Substring(PastaNoZip.Length);
                    // Only files directly inside DorbeNo/ that end in .dll pass. Subfolders, empty
                    // names and names with path parts are skipped.
                    if (nome.Length == 0
                        || nome.Contains('/')
                        || nome != Path.GetFileName(nome)           // sem ..
                        || !nome.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) // só as DLLs do plugin
                    {
                        continue;
                    }

                    // Extrai direto, sem passar pela memória toda.
                    var destino = Path.Combine(pasta, nome);
                    // Overwrite lets a .new left by an earlier failed run be replaced. Current
                    // DLLs are untouched until the swap below.
                    entrada.ExtractToFile(destino + ".new", overwrite: true);
                    prontos.Add(destino);
                }
            }

            // An archive with no matching DLLs throws here, before any existing file is renamed.
            if (prontos.Count == 0)
            {
                throw new InvalidDataException("o zip nao tem as DLLs do plugin");
            }

            // Troca de uma vez só: se a segunda falhar, devolve a que já tinha saído.
            var feitos = new System.Collections.Generic.List<string>();
            try
            {
                foreach (var destino in prontos)
                {
                    if (File.Exists(destino))
                    {
                        // File.Move without overwrite throws if .old already exists. If that .old
                        // is locked and cannot be deleted, the move fails and the rollback runs.
                        TentarApagar(destino + ".old");
                        File.Move(destino, destino + ".old");
                    }

                    // The entry is recorded before its move, so a failure in this very move still
                    // restores its .old.
                    feitos.Add(destino);
                    File.Move(destino + ".new", destino);
                }
            }
            catch
            {
                foreach (var destino in feitos)
                {
                    try
                    {
                        if (File.Exists(destino + ".old"))
                        {
                            if (File.Exists(destino))
                            {
                                // The new file is parked as .new so .old can move back into place.
                                // The cleanup below then deletes it.
                                File.Move(destino, destino + ".new", overwrite: true);
                            }

                            File.Move(destino + ".old", destino);
                        }
                        else if (File.Exists(destino))
                        {
                            // DLL que não existia antes: sai junto com as outras
                            File.Move(destino, destino + ".new", overwrite: true);
                        }
                    }
                    catch
                    {
                        // já não tem o que fazer além de seguir para o próximo
                    }
                }

                foreach (var destino in prontos)
                {
                    TentarApagar(destino + ".new");
                }

                // The exception is rethrown so the caller logs it and Instalada stays unset.
                throw;
            }
        }

        /// <summary>
        /// DLL carregada não pode ser apagada nem trocada na hora. O que ficou de
        /// quando a versão anterior estava em uso vai embora na próxima execução.
        /// </summary>
        private static void LimparSobras()
        {
            try
            {
                // Every *.old and *.new in the plugin folder is removed, not only the plugin's
                // own. This runs before the check so leftovers cannot collide with a new swap.
                foreach (var caminho in Directory.GetFiles(Pasta, "*.old"))
                {
                    TentarApagar(caminho);
                }

                foreach (var caminho in Directory.GetFiles(Pasta, "*.new"))
                {
                    TentarApagar(caminho);
                }
            }
            catch
            {
                // a limpeza nunca derruba o plugin
            }
        }

        private static void TentarApagar(string caminho)
        {
            try
            {
                if (File.Exists(caminho))
                {
                    File.Delete(caminho);
                }
            }
            catch
            {
                // travado pelo jogo por enquanto, a limpeza pega na próxima vez
            }
        }

        private sealed class Info
        {
            [System.Text.Json.Serialization.JsonPropertyName("versao")]
            public string Versao { get; set; } = "";

            [System.Text.Json.Serialization.JsonPropertyName("url")]
            public string Url { get; set; } = "";

            [System.Text.Json.Serialization.JsonPropertyName("sha256")]
            public string Sha256 { get; set; } = "";

            [System.Text.Json.Serialization.JsonPropertyName("tamanho_bytes")]
            public long TamanhoBytes { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("assinatura")]
            public string Assinatura { get; set; } = "";
        }
    }
}
