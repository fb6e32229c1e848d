/*
 * Holds the interface text in one language and switches it to match the game's current language.
 * Atual starts as the English set, and Codigo as "en". Atualizar is polled repeatedly: it reads
 * TranslationManager.CurrentLanguage, compares it with the last value read, and only on a change
 * asks Escolher for a language code and a factory. It then publishes the fresh text set and code
 * through the volatile statics and logs the mapping. Callers read fields from Atual, or use the
 * Kits, Clubes and KitsInstalados helpers to get singular or counted wording.
 */
using SI.Translation;

namespace DorbeNo.InGame;

/// <summary>
/// Textos da interface nos idiomas suportados.
///
/// O idioma e decidido pela lingua atual do jogo
/// (TranslationManager.CurrentLanguage). A leitura se repete a cada
/// atualizacao, e os textos so sao trocados quando a lingua muda.
/// </summary>
internal sealed class Textos
{
    /// <summary>
    /// Each factory fills these fields through an object initializer, so a field left out of one
    /// factory would stay null for that language. Several fields are composite format templates
    /// with {0}, {1} or {2} slots that a caller fills with string.Format, so each translation must
    /// keep the same slots.
    /// </summary>
    public string BaixarKits;
    public string DicaClube;
    public string BaixarLiga;
    public string BaixarPais;
    public string DicaLote;
    /// <summary>
    /// {0} receives the installed version.
    /// </summary>
    public string AtualizacaoPronta;
    public string Formato3D;
    public string Formato2D;
    public string FormatoAmbos;
    public string Procurando;
    public string LendoClubes;
    public string Verificando;
    /// <summary>
    /// {0} and {1} are the current position and the total count, for example "Downloading 3/10…".
    /// </summary>
    public string Baixando;
    public string AtualizandoJogo;
    public string Cancelando;
    public string CliqueCancelar;
    /// <summary>
    /// Three slots: {0} and {1} are what is downloaded and from where, and {2} goes in parentheses.
    /// The German text moves the verb but keeps all three.
    /// </summary>
    public string Confirmar;
    public string UmKit;
    public string NKits;
    public string UmClube;
    public string NClubes;
    public string UmKitInstalado;
    public string NKitsInstalados;
    public string JaAtualizados;
    public string Organizados;
    public string Cancelado;
    /// <summary>
    /// {0} of {1} gives a failure count against the total, for example "2 of 5 failed".
    /// </summary>
    public string Falharam;
    public string ClubeSemKits;
    public string NenhumClubeComKits;
    public string SemConexao;
    public string SemListaClubes;
    public string PastaNaoEncontrada;
    public string ErroInstalar;
    public string ErroPreparar;
    public string ErroLerClubes;
    /// <summary>
    /// Wraps another message in {0} and appends the restart hint.
    /// </summary>
    public string ReinicieJogo;

    // Padrao: ingles.
    public static volatile Textos Atual = Ingles();

    // Codigo do idioma escolhido (2 letras).
    public static volatile string Codigo = "en";

    /// <summary>
    /// The raw language string from the last successful read, kept to detect changes. It starts
    /// null, so if the first read also returns null, Atualizar returns early and the English
    /// default stays.
    /// </summary>
    private static string? _idiomaLido;
    /// <summary>
    /// Order matters, because Escolher returns on the first marker that matches while walking this
    /// list top to bottom. English is last and also serves as the fallback. Each entry pairs the
    /// two-letter code published in Codigo with the factory that builds that language's texts.
    /// </summary>
    private static readonly System.Collections.Generic.List<(string Codigo, string[] Marcadores, System.Func<Textos> Fabrica)> Idiomas =
        new()
        {
            ("pt", new[] { "portug", "pt" }, Portugues),
            ("es", new[] { "espa", "spanish", "latin", "es" }, Espanhol),
            ("fr", new[] { "fran", "french", "fr" }, Frances),
            ("de", new[] { "deutsch", "german", "de" }, Alemao),
            ("it", new[] { "ital", "it" }, Italiano),
            ("en", new[] { "english", "en" }, Ingles),
        };

    /// <summary>
    /// Relê a lingua do jogo e, se ela mudou, troca os textos.
    /// </summary>
    public static void Atualizar()
    {
        string lingua;

        // A failed read is not an error here. The method just keeps the current texts and tries
        // again on the next call.
        try
        {
            lingua = TranslationManager.CurrentLanguage;
        }
        catch
        {
            // _idiomaLido is not touched, so the next successful read is still seen as a change.
            return; // ainda nao ha lingua para ler - segue com o que esta
        }

        // String equality on the raw value, so an unchanged language costs no lookup and builds no
        // new Textos.
        if (lingua == _idiomaLido)
        {
            return;
        }

        // Record the raw string before choosing. A value that falls back to English is then not
        // looked up again on every call.
        _idiomaLido = lingua;
        var (codigo, atual) = Escolher(lingua);
        // Atual and Codigo are two separate volatile writes, so a reader could briefly see the new
        // texts with the old code.
        Atual = atual;
        Codigo = codigo;
        Plugin.Registro.LogInfo($"idioma do jogo '{lingua}' -> textos '{codigo}'");
    }

    /// <summary>
    /// Only exactly 1 uses the singular text; any other count, including 0 and negatives, is
    /// formatted into the plural template. For example, Kits(1) gives "1 kit" and Kits(0) gives "0
    /// kits".
    /// </summary>
    public string Kits(int n) => n == 1 ? UmKit : string.Format(NKits, n);
    public string Clubes(int n) => n == 1 ? UmClube : string.Format(NClubes, n);
    public string KitsInstalados(int n) => n == 1 ? UmKitInstalado : string.Format(NKitsInstalados, n);

    // Marcadores de ate 3 letras sao comparados com o prefixo do codigo. Os
    // maiores sao procurados por contencao no nome da lingua. Os mais
    // especificos vem primeiro, e um valor desconhecido cai no ingles.
    private static (string, Textos) Escolher(string idioma)
    {
        // A null input becomes an empty string. An empty or unknown value then matches no marker
        // and reaches the English fallback.
        var v = (idioma ?? "").Trim().ToLowerInvariant();
        // The first piece before a hyphen, underscore or space acts as the code. "pt-BR" gives
        // "pt", "es_ES" gives "es", and "brazilian portuguese" gives "brazilian".
        var iso2 = v.Split('-', '_', ' ')[0];
        foreach (var (codigo, marcadores, fabrica) in Idiomas)
        {
            foreach (var m in marcadores)
            {
                // Short markers must equal that first piece; longer ones only need to appear
                // anywhere in the lowercased value. For "Brazilian Portuguese", "portug" is found
                // by containment, so it gives pt. For "es-ES", "es" equals the piece, so it gives
                // es. For "English", no earlier entry matches, and the "english" marker gives en.
                if (m.Length <= 3 ? iso2 == m : v.Contains(m))
                {
                    // The factory is called here, so each language change yields a fresh Textos
                    // instance.
                    return (codigo, fabrica());
                }
            }
        }

        // Reached when no marker of any entry matched, for example an empty string or a language
        // missing from the list.
        return ("en", Ingles());
    }

    /// <summary>
    /// The Portuguese set, chosen for codes equal to "pt" or names containing "portug".
    /// </summary>
    private static Textos Portugues() => new()
    {
        BaixarKits = "Baixar Kits do Clube",
        DicaClube = "Baixa e instala os kits deste clube do FM Kits Hub",
        BaixarLiga = "Baixar Kits da Liga",
        BaixarPais = "Baixar Kits do País",
        DicaLote = "Baixa e instala os kits de todos os clubes desta tela que existem no FM Kits Hub",
        AtualizacaoPronta = "Versão {0} instalada: reinicie o FM",
        Formato3D = "Kits 3D",
        Formato2D = "Kits 2D",
        FormatoAmbos = "3D e 2D",
        Procurando = "Procurando…",
        LendoClubes = "Lendo clubes…",
        Verificando = "Verificando…",
        Baixando = "Baixando {0}/{1}…",
        AtualizandoJogo = "Atualizando o jogo…",
        Cancelando = "Cancelando…",
        CliqueCancelar = "{0} (clique para cancelar)",
        Confirmar = "Baixar {0} de {1} ({2})? Clique para confirmar",
        UmKit = "1 kit",
        NKits = "{0} kits",
        UmClube = "1 clube",
        NClubes = "{0} clubes",
        UmKitInstalado = "1 kit instalado",
        NKitsInstalados = "{0} kits instalados",
        JaAtualizados = "Kits já atualizados",
        Organizados = "Kits organizados nas pastas",
        Cancelado = "Cancelado ({0})",
        Falharam = "{0} de {1} falharam",
        ClubeSemKits = "Clube sem kits no Hub",
        NenhumClubeComKits = "Nenhum destes clubes tem kits no Hub",
        SemConexao = "Sem conexão com o FM Kits Hub",
        SemListaClubes = "Sem a lista de clubes do FM Kits Hub",
        PastaNaoEncontrada = "Pasta de kits não encontrada",
        ErroInstalar = "Erro ao instalar (veja o log)",
        ErroPreparar = "Erro ao preparar (veja o log)",
        ErroLerClubes = "Não consegui ler os clubes",
        ReinicieJogo = "{0} (reinicie o jogo)",
    };

    /// <summary>
    /// The English set, which also supplies the starting value of Atual and the fallback in
    /// Escolher. It is built anew on each call.
    /// </summary>
    private static Textos Ingles() => new()
    {
        BaixarKits = "Download Club Kits",
        DicaClube = "Downloads and installs this club's kits from FM Kits Hub",
        BaixarLiga = "Download League Kits",
        BaixarPais = "Download Country Kits",
        DicaLote = "Downloads and installs the kits of every club on this screen that FM Kits Hub has",
        AtualizacaoPronta = "Version {0} installed: restart FM",
        Formato3D = "3D Kits",
        Formato2D = "2D Kits",
        FormatoAmbos = "3D and 2D",
        Procurando = "Searching…",
        LendoClubes = "Reading clubs…",
        Verificando = "Checking…",
        Baixando = "Downloading {0}/{1}…",
        AtualizandoJogo = "Updating the game…",
        Cancelando = "Cancelling…",
        CliqueCancelar = "{0} (click to cancel)",
        Confirmar = "Download {0} from {1} ({2})? Click to confirm",
        UmKit = "1 kit",
        NKits = "{0} kits",
        UmClube = "1 club",
        NClubes = "{0} clubs",
        UmKitInstalado = "1 kit installed",
        NKitsInstalados = "{0} kits installed",
        JaAtualizados = "Kits already up to date",
        Organizados = "Kits sorted into folders",
        Cancelado = "Cancelled ({0})",
        Falharam = "{0} of {1} failed",
        ClubeSemKits = "No kits for this club on the Hub",
        NenhumClubeComKits = "None of these clubs has kits on the Hub",
        SemConexao = "Can't reach FM Kits Hub",
        SemListaClubes = "FM Kits Hub club list unavailable",
        PastaNaoEncontrada = "Kits folder not found",
        ErroInstalar = "Install error (see the log)",
        ErroPreparar = "Error while checking (see the log)",
        ErroLerClubes = "Couldn't read the clubs",
        ReinicieJogo = "{0} (restart the game)",
    };

    /// <summary>
    /// The Spanish set; names containing "latin" also map here.
    /// </summary>
    private static Textos Espanhol() => new()
    {
        BaixarKits = "Descargar Equipaciones del Club",
        DicaClube = "Descarga e instala las equipaciones de este club desde FM Kits Hub",
        BaixarLiga = "Descargar Equipaciones de la Liga",
        BaixarPais = "Descargar Equipaciones del País",
        DicaLote = "Descarga e instala las equipaciones de todos los clubes de esta pantalla que hay en FM Kits Hub",
        AtualizacaoPronta = "Versión {0} instalada: reinicia FM",
        Formato3D = "Equipaciones 3D",
        Formato2D = "Equipaciones 2D",
        FormatoAmbos = "3D y 2D",
        Procurando = "Buscando…",
        LendoClubes = "Leyendo clubes…",
        Verificando = "Comprobando…",
        Baixando = "Descargando {0}/{1}…",
        AtualizandoJogo = "Actualizando el juego…",
        Cancelando = "Cancelando…",
        CliqueCancelar = "{0} (clic para cancelar)",
        Confirmar = "¿Descargar {0} de {1} ({2})? Clic para confirmar",
        UmKit = "1 equipación",
        NKits = "{0} equipaciones",
        UmClube = "1 club",
        NClubes = "{0} clubes",
        UmKitInstalado = "1 equipación instalada",
        NKitsInstalados = "{0} equipaciones instaladas",
        JaAtualizados = "Equipaciones ya actualizadas",
        Organizados = "Equipaciones ordenadas en carpetas",
        Cancelado = "Cancelado ({0})",
        Falharam = "{0} de {1} fallaron",
        ClubeSemKits = "Club sin equipaciones en el Hub",
        NenhumClubeComKits = "Ninguno de estos clubes tiene equipaciones en el Hub",
        SemConexao = "Sin conexión con FM Kits Hub",
        SemListaClubes = "Lista de clubes de FM Kits Hub no disponible",
        PastaNaoEncontrada = "Carpeta de equipaciones no encontrada",
        ErroInstalar = "Error al instalar (ver el registro)",
        ErroPreparar = "Error al comprobar (ver el registro)",
        ErroLerClubes = "No pude leer los clubes",
        ReinicieJogo = "{0} (reinicia el juego)",
    };

    /// <summary>
    /// The French set.
    /// </summary>
    private static Textos Frances() => new()
    {
        BaixarKits = "Télécharger les Maillots du Club",
        DicaClube = "Télécharge et installe les maillots de ce club depuis FM Kits Hub",
        BaixarLiga = "Télécharger les Maillots de la Ligue",
        BaixarPais = "Télécharger les Maillots du Pays",
        DicaLote = "Télécharge et installe les maillots de tous les clubs de cet écran présents sur FM Kits Hub",
        AtualizacaoPronta = "Version {0} installée : redémarrez FM",
        Formato3D = "Maillots 3D",
        Formato2D = "Maillots 2D",
        FormatoAmbos = "3D et 2D",
        Procurando = "Recherche…",
        LendoClubes = "Lecture des clubs…",
        Verificando = "Vérification…",
        Baixando = "Téléchargement {0}/{1}…",
        AtualizandoJogo = "Mise à jour du jeu…",
        Cancelando = "Annulation…",
        CliqueCancelar = "{0} (cliquer pour annuler)",
        Confirmar = "Télécharger {0} de {1} ({2}) ? Cliquer pour confirmer",
        UmKit = "1 maillot",
        NKits = "{0} maillots",
        UmClube = "1 club",
        NClubes = "{0} clubs",
        UmKitInstalado = "1 maillot installé",
        NKitsInstalados = "{0} maillots installés",
        JaAtualizados = "Maillots déjà à jour",
        Organizados = "Maillots rangés dans les dossiers",
        Cancelado = "Annulé ({0})",
        Falharam = "{0} sur {1} ont échoué",
        ClubeSemKits = "Aucun maillot pour ce club sur le Hub",
        NenhumClubeComKits = "Aucun de ces clubs n'a de maillots sur le Hub",
        SemConexao = "Impossible de joindre FM Kits Hub",
        SemListaClubes = "Liste des clubs de FM Kits Hub indisponible",
        PastaNaoEncontrada = "Dossier des maillots introuvable",
        ErroInstalar = "Erreur d'installation (voir le journal)",
        ErroPreparar = "Erreur de vérification (voir le journal)",
        ErroLerClubes = "Impossible de lire les clubs",
        ReinicieJogo = "{0} (redémarrez le jeu)",
    };

    /// <summary>
    /// The German set, matched by "deutsch", "german" or a leading "de".
    /// </summary>
    private static Textos Alemao() => new()
    {
        BaixarKits = "Vereinstrikots Laden",
        DicaClube = "Lädt die Trikots dieses Vereins von FM Kits Hub und installiert sie",
        BaixarLiga = "Ligatrikots Laden",
        BaixarPais = "Landestrikots Laden",
        DicaLote = "Lädt die Trikots aller Vereine dieser Ansicht, die es auf FM Kits Hub gibt, und installiert sie",
        AtualizacaoPronta = "Version {0} installiert: FM neu starten",
        Formato3D = "3D-Trikots",
        Formato2D = "2D-Trikots",
        FormatoAmbos = "3D und 2D",
        Procurando = "Suche…",
        LendoClubes = "Vereine werden gelesen…",
        Verificando = "Prüfung…",
        Baixando = "Lade {0}/{1}…",
        AtualizandoJogo = "Spiel wird aktualisiert…",
        Cancelando = "Abbruch…",
        CliqueCancelar = "{0} (klicken zum Abbrechen)",
        Confirmar = "{0} von {1} laden ({2})? Klicken zum Bestätigen",
        UmKit = "1 Trikot",
        NKits = "{0} Trikots",
        UmClube = "1 Verein",
        NClubes = "{0} Vereinen",
        UmKitInstalado = "1 Trikot installiert",
        NKitsInstalados = "{0} Trikots installiert",
        JaAtualizados = "Trikots schon aktuell",
        Organizados = "Trikots in Ordner sortiert",
        Cancelado = "Abgebrochen ({0})",
        Falharam = "{0} von {1} fehlgeschlagen",
        ClubeSemKits = "Keine Trikots für diesen Verein im Hub",
        NenhumClubeComKits = "Keiner dieser Vereine hat Trikots im Hub",
        SemConexao = "FM Kits Hub nicht erreichbar",
        SemListaClubes = "Vereinsliste von FM Kits Hub nicht verfügbar",
        PastaNaoEncontrada = "Trikot-Ordner nicht gefunden",
        ErroInstalar = "Fehler beim Installieren (siehe Log)",
        ErroPreparar = "Fehler bei der Prüfung (siehe Log)",
        ErroLerClubes = "Vereine konnten nicht gelesen werden",
        ReinicieJogo = "{0} (Spiel neu starten)",
    };

    /// <summary>
    /// The Italian set. Its NClubes keeps "club" unchanged in the plural, so only the number
    /// changes.
    /// </summary>
    private static Textos Italiano() => new()
    {
        BaixarKits = "Scarica Maglie del Club",
        DicaClube = "Scarica e installa le maglie di questo club da FM Kits Hub",
        BaixarLiga = "Scarica Maglie del Campionato",
        BaixarPais = "Scarica Maglie della Nazione",
        DicaLote = "Scarica e installa le maglie di tutti i club di questa schermata presenti su FM Kits Hub",
        AtualizacaoPronta = "Versione {0} installata: riavvia FM",
        Formato3D = "Maglie 3D",
        Formato2D = "Maglie 2D",
        FormatoAmbos = "3D e 2D",
        Procurando = "Ricerca…",
        LendoClubes = "Lettura dei club…",
        Verificando = "Verifica…",
        Baixando = "Download {0}/{1}…",
        AtualizandoJogo = "Aggiornamento del gioco…",
        Cancelando = "Annullamento…",
        CliqueCancelar = "{0} (clicca per annullare)",
        Confirmar = "Scaricare {0} di {1} ({2})? Clicca per confermare",
        UmKit = "1 maglia",
        NKits = "{0} maglie",
        UmClube = "1 club",
        NClubes = "{0} club",
        UmKitInstalado = "1 maglia installata",
        NKitsInstalados = "{0} maglie installate",
        JaAtualizados = "Maglie già aggiornate",
        Organizados = "Maglie ordinate nelle cartelle",
        Cancelado = "Annullato ({0})",
        Falharam = "{0} di {1} non riuscite",
        ClubeSemKits = "Nessuna maglia per questo club sull'Hub",
        NenhumClubeComKits = "Nessuno di questi club ha maglie sull'Hub",
        SemConexao = "FM Kits Hub non raggiungibile",
        SemListaClubes = "Elenco club di FM Kits Hub non disponibile",
        PastaNaoEncontrada = "Cartella delle maglie non trovata",
        ErroInstalar = "Errore di installazione (vedi il log)",
        ErroPreparar = "Errore di verifica (vedi il log)",
        ErroLerClubes = "Impossibile leggere i club",
        ReinicieJogo = "{0} (riavvia il gioco)",
    };
}
