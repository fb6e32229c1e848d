/*
 * Pins rules that the installer and the updater depend on, reaching private methods by reflection
 * where needed. These are: reading a club id from a typed value, failing when the screen's entity
 * lacks its team list, and the updater's checks on latest.json. Publicar writes a zip and its
 * manifest under the fixture's data folder, where the updater reads them. The tests confirm that a
 * rejected update leaves the program folder's files unchanged and that a failed file swap removes
 * the new DLL.
 */
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using DorbeNo.InGame;
using Exemplo;
using FM.UI;
using SI.Core;
using Xunit;

namespace DorbeNo.Testes;

/// <summary>The rules the jobs rest on: the club ids, the club list the game doesn't answer, the updater's checks.</summary>
public class RegrasTestes
{
    /// <summary>
    /// Dots are dropped as thousands separators; any other non-digit, or a value of zero, gives
    /// null.
    /// </summary>
    [Theory]
    [InlineData("1.234.567", 1234567L)]
    [InlineData("12a", null)]
    [InlineData("0", null)]
    public void IdDoClube(string texto, long? id) =>
        Assert.Equal(id, (long?)typeof(ColetaClubes).GetMethod("LerId", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [new TypedValue(texto)]));

    [Fact]
    public void JogoSemListaDeClubes()
    {
        using var cenario = new Cenario { Documento = Telas.Liga(["101"]) };
        ((Entidade)ManualSingleton<PanelHistoryManagerModule>.Instance!.PanelHistoryManager.m_history[0].Arguments[0].Value.Get()!).Campos.Remove("TeamList");

        Assert.Equal("Couldn't read the clubs", cenario.Instalar());
    }

    [Fact]
    public void AtualizacaoComAssinaturaQueNaoConfereNaoMexeNaPasta()
    {
        using var cenario = new Cenario();
        Publicar(cenario, "9.9.9");
        // Snapshot of the name, size and write time of every program-folder file, compared again
        // after the updater gives up.
        string antes = Arquivos();

        // The background updater rejects the manifest's signature and logs why, without touching
        // any file.
        cenario.Ate(() => cenario.Log.Contains("atualizacao 9.9.9 ignorada: assinatura nao confere"), 40);

        Assert.Equal(antes, Arquivos());
    }

    /// <summary>
    /// Each of the first three rows breaks one manifest field. The last offers the plug-in's own
    /// version, which is skipped without any warning line.
    /// </summary>
    [Theory]
    [InlineData("9.9.9", "zz", null, null, "sha256 invalido")]
    [InlineData("9.9.9", null, "http://127.0.0.1:9/outro/DorbeNo.zip", null, "endereco inesperado")]
    [InlineData("9.9.9", null, null, 0L, "tamanho inesperado")]
    [InlineData("1.0.1", null, null, null, null)]
    public async Task AtualizacaoIgnorada(string versao, string? sha, string? url, long? tamanho, string? motivo)
    {
        using var cenario = new Cenario();
        Publicar(cenario, versao, sha, url, tamanho);

        var tarefa = (Task)typeof(Atualizador).GetMethod("VerificarAsync", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
        await tarefa;

        // The task's result is null whenever the update is not taken.
        Assert.Null(tarefa.GetType().GetProperty("Result")!.GetValue(tarefa));
        string? linha = cenario.Log.Split('\n').FirstOrDefault(l => l.Contains(" ignorada: "));
        Assert.Equal(motivo == null ? null : $"[Warning:FM Kits Hub] atualizacao {versao} ignorada: {motivo}", linha);
    }

    [Fact]
    public void AtualizacaoQueFalhaNaTrocaTiraADllNova()
    {
        // A directory holds the name of the second DLL in the zip, so writing that entry throws an
        // IOException after the first DLL exists; the installer must then delete the first one.
        string nova = Path.Combine(Instalador.PastaPrograma, "DorbeNo.Nova.dll"), ocupada = Path.Combine(Instalador.PastaPrograma, "DorbeNo.Ocupada.dll");
        Directory.CreateDirectory(ocupada);
        try
        {
            var erro = Assert.Throws<TargetInvocationException>(() => typeof(Atualizador).GetMethod("Instalar", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [Zip(nova, ocupada)]));
            Assert.IsAssignableFrom<IOException>(erro.InnerException);
            Assert.False(File.Exists(nova));
        }
        finally
        {
            // Cleanup runs even if an assertion fails. Deleting the new file does nothing when the
            // installer already removed it.
            File.Delete(nova);
            Directory.Delete(ocupada);
        }
    }

    /// <summary>A zip with the plug-in's DLL on the update site, and its latest.json signed by no trusted key.</summary>
    private static void Publicar(Cenario cenario, string versao, string? sha = null, string? url = null, long? tamanho = null)
    {
        byte[] bytes = Zip("DorbeNo.InGame.dll");
        string pasta = Directory.CreateDirectory(Path.Combine(cenario.Dados, "plugin")).FullName;
        File.WriteAllBytes(Path.Combine(pasta, "DorbeNo.zip"), bytes);
        // By default the fields describe this zip exactly (the expected url, its SHA-256 hex and
        // its length), so each test varies only the field it passes.
        File.WriteAllText(Path.Combine(pasta, "latest.json"), System.Text.Json.JsonSerializer.Serialize(new
        {
            versao,
            url = url ?? Environment.GetEnvironmentVariable("DORBENO_PLUGIN_UPDATE_BASE") + "DorbeNo.zip",
            sha256 = sha ?? Convert.ToHexStringLower(SHA256.HashData(bytes)),
            tamanho_bytes = tamanho ?? bytes.Length,
            assinatura = Convert.ToBase64String(new byte[64]),
        }));
    }

    /// <summary>A zip with these DLLs in the plug-in's folder.</summary>
    private static byte[] Zip(params string[] dlls)
    {
        using var memoria = new MemoryStream();
        // leaveOpen true keeps the memory stream usable after the archive is disposed; disposing
        // writes the archive's directory before ToArray reads the bytes.
        using (var zip = new ZipArchive(memoria, ZipArchiveMode.Create, true))
            foreach (string nome in dlls)
                using (var dll = zip.CreateEntry("DorbeNo/" + Path.GetFileName(nome)).Open())
                    dll.Write("nova"u8);
        return memoria.ToArray();
    }

    /// <summary>
    /// The round-trip write time catches a rewrite even when the file size stays the same.
    /// </summary>
    private static string Arquivos() => string.Join("\n", Directory.GetFiles(Instalador.PastaPrograma)
        .Select(a => $"{a} {new FileInfo(a).Length} {File.GetLastWriteTimeUtc(a):O}"));
}
