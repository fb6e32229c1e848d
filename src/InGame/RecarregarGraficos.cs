using BepInEx.Logging;
using SI.Bindable;
using SI.Core;
using UnityEngine;

namespace DorbeNo.InGame;

/// <summary>
/// Deixa o jogo enxergar os kits recem-instalados sem reiniciar. Registra a
/// pasta de kits no ResourcesSubsystem e acompanha o mapa de recursos. Quando o
/// mapa para de crescer, ou quando passa o limite de espera, manda recarregar
/// as telas.
/// </summary>
internal sealed class RecarregarGraficos
{
    /// <summary>
    /// All three limits are in seconds of Time.unscaledTime, so a paused or slowed game clock does
    /// not stretch the wait.
    /// </summary>
    private const float EsperaMinima = 0.3f;
    private const float Estabilidade = 0.3f;
    private const float EsperaMaxima = 15f;

    private ResourcesSubsystem? _recursos;
    private float _inicio;
    private float _ultimaMudanca;
    private int _ultimoTamanho;
    private int _tamanhoInicial;

    public bool EmAndamento => _recursos != null;

    public bool Iniciar(string pastaKits)
    {
        try
        {
            if (string.IsNullOrEmpty(pastaKits) || !System.IO.Directory.Exists(pastaKits))
            {
                Plugin.Registro.LogWarning($"recarregar: pasta de kits nao encontrada ({pastaKits})");
                return false;
            }

            var recursos = Object.FindObjectOfType<ResourcesSubsystem>();
            if (recursos == null)
            {
                Plugin.Registro.LogWarning("recarregar: ResourcesSubsystem nao encontrado");
                return false;
            }

            // The starting count is kept only for the log line that reports how many resources the
            // registration added; a null map counts as 0.
            _tamanhoInicial = _ultimoTamanho = recursos.m_resourceMap?.Count ?? 0;
            // The count is taken before registering so that entries added by this call show up as
            // a change on the first check.
            recursos.RegisterLocalPath(pastaKits, null);
            // The subsystem is stored only after registration succeeded; a non-null value is what
            // makes EmAndamento true and Acompanhar do work.
            _recursos = recursos;
            _inicio = _ultimaMudanca = Time.unscaledTime;
            return true;
        }
        catch (System.Exception ex)
        {
            Plugin.Registro.LogError($"recarregar: falhou ao registrar a pasta: {ex}");
            // Clearing the field on failure makes Acompanhar report finished on its next call
            // instead of waiting on a half-started registration.
            _recursos = null;
            return false;
        }
    }

    /// <summary>
    /// Confere a espera a cada quadro. Quando o mapa de recursos fica estavel,
    /// ou quando se atinge o limite duro, manda recarregar as telas. Devolve
    /// true quando termina e pode ser descartado.
    /// </summary>
    public bool Acompanhar()
    {
        if (_recursos == null)
        {
            return true; // nada a fazer (registro nao iniciado ou falhou)
        }

        var agora = Time.unscaledTime;
        var tamanho = _recursos.m_resourceMap?.Count ?? 0;
        if (tamanho != _ultimoTamanho)
        {
            _ultimoTamanho = tamanho;
            _ultimaMudanca = agora;
        }

        var decorrido = agora - _inicio;
        // Both conditions must hold: at least 0.3 s since start and 0.3 s with no size change.
        // Example: a change at 1.0 s makes it stable at 1.3 s.
        var estavel = decorrido >= EsperaMinima && agora - _ultimaMudanca >= Estabilidade;
        // The 15 s hard limit reloads anyway, so a map that keeps growing cannot hold the wait
        // forever.
        if (!estavel && decorrido < EsperaMaxima)
        {
            return false;
        }

        // Cleared before the redraw so that a failure or a missing PanelManager still ends the
        // wait and the reload is tried once per Iniciar.
        _recursos = null;

        try
        {
            var paineis = Object.FindObjectOfType<PanelManager>();
            if (paineis == null)
            {
                Plugin.Registro.LogWarning("recarregar: PanelManager nao encontrado; os kits aparecem ao trocar de tela");
                return true;
            }

            paineis.ReloadPanels();
            Plugin.Registro.LogInfo($"recarregar: pronto em {decorrido:0.0}s (+{tamanho - _tamanhoInicial} recursos no mapa)");
        }
        catch (System.Exception ex)
        {
            Plugin.Registro.LogError($"recarregar: falhou ao redesenhar as telas: {ex}");
        }

        return true;
    }
}
