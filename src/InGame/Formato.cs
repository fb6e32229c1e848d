namespace DorbeNo.InGame;

/// <summary>
/// Que formato de kit baixar.
/// </summary>
internal enum Formato
{
    /// <summary>
    /// Ambos comes first, so it is the default value of a Formato field.
    /// </summary>
    Ambos,
    Kits3D,
    Kits2D,
}
