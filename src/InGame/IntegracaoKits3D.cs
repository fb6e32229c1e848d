using System;
using System.Linq;
using System.Reflection;

namespace DorbeNo.InGame;

/// <summary>
/// Avisa o Kits 3D de que há kits novos na pasta.
///
/// <br/><br/>
/// Achado por reflexão e não por uma dependência no projeto: a integração é
/// opcional, então sem o Kits 3D (ou sem este método nele) nada acontece além do aviso
/// de que os kits novos só aparecem em 3D após reiniciar.
/// </summary>
internal static class IntegracaoKits3D
{
    const string NomeAssembly = "FMActionLink.Kits";
    const string NomeTipo = "FMActionLink.Kits.KitIndex";

    static MethodInfo? _build;
    static bool _procurado;

    /// <summary>
    /// Bloqueante: só chegue aqui a partir de um trabalhador.
    /// </summary>
    public static void ReconstruirIndice()
    {
        MethodInfo? build = Localizar();
        if (build is null)
            return;

        try
        {
            DateTime inicio = DateTime.UtcNow;
            // Static method, so no instance; this call blocks for as long as the index rebuild
            // takes.
            build.Invoke(null, null);
            Plugin.Registro.LogInfo($"Kits 3D: indice reconstruido em {(DateTime.UtcNow - inicio).TotalMilliseconds:0} ms");
        }
        catch (Exception ex)
        {
            // Reflection wraps the mod's own exception, so the inner message is logged when there
            // is one.
            Plugin.Registro.LogWarning($"Kits 3D: nao consegui reconstruir o indice: " +
                $"{(ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message}");
        }
    }

    static MethodInfo? Localizar()
    {
        // The lookup runs once per process: a miss is cached as null too, so a mod loaded later is
        // never seen.
        if (_procurado)
            return _build;
        _procurado = true;

        // Do jeito que o Kits 3D se encontra: o nome do assembly na AppDomain, não o caminho do arquivo.
        Assembly? alvo = AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(a => a.GetName().Name == NomeAssembly);
        if (alvo is null)
            return null;

        // Only a public static parameterless Build matches; an overload with arguments is ignored.
        _build = alvo.GetType(NomeTipo)?.GetMethod("Build", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
        Plugin.Registro.Log(
            _build is not null ? BepInEx.Logging.LogLevel.Info : BepInEx.Logging.LogLevel.Warning,
            _build is not null
                ? $"Kits 3D {alvo.GetName().Version} encontrado: o indice dele sera atualizado apos cada instalacao"
                : "Kits 3D encontrado, mas sem KitIndex.Build(): os kits novos so aparecem em 3D apos reiniciar");
        return _build;
    }
}
