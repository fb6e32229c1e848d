namespace DorbeNo.InGame;

/// <summary>
/// O que aconteceu no ultimo download.
/// </summary>
internal enum TipoResultado
{
    /// <summary>
    /// Ok is the default value of a TipoResultado field that was never set.
    /// </summary>
    Ok,
    Aviso,
    Erro,
}
