/*
 * Adds a batch download button to league and nation screens and drives it as a per-frame state
 * machine. Update first makes sure the button is still attached and rebuilds it after a screen
 * change, then moves the current step forward and refreshes the label. A click opens the format
 * menu. ColetaClubes then gathers the club IDs, Instalador.PrepararAsync builds a plan in the
 * background, a second click confirms within a time window, and Instalador.ExecutarAsync
 * downloads. RecarregarGraficos reloads the game when files changed. Background tasks hand their
 * results back through the volatile fields, which the main thread polls every frame.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SI.Core;
using UnityEngine;
using UnityEngine.UIElements;

namespace DorbeNo.InGame
{
    /// <summary>
    /// Um botão que baixa os kits de uma liga ou de um país inteiro, sem abrir clube nenhum.
    /// Só aparece em tela de comp ou de país.
    /// </summary>
    /// <remarks>
    /// O botão procura a linha do cabeçalho que mostra o ID e lê os clubes a partir
    /// do objeto da tela.
    /// </remarks>
    public class BotaoLote : MonoBehaviour
    {
        private const string NomeBotao = "dorbeno-lote";
        /// <summary>
        /// Seconds, in unscaled time, that the confirmation prompt waits for a second click before
        /// going back to idle.
        /// </summary>
        private const float TempoConfirmacao = 15f;
        /// <summary>
        /// Seconds the final result stays on the label before the idle caption returns.
        /// </summary>
        private const float TempoResultado = 8f;

        // Reconhece qualquer letra de tipo de objeto em vez de uma lista fixa.
        private static readonly Regex RegexId = new(@"\(\s*[^\W\d_]{1,8}\s*[:：]\s*(\d+)\s*\)");

        /// <summary>
        /// The default classes are cleared and replaced by these lists, so the button and its text
        /// take the game's own styles.
        /// </summary>
        private static readonly string[] ClassesBotao = { "row-direction-normal", "buttons-button-primary-default", "navigatable-no-cursor" };
        private static readonly string[] ClassesTexto = { "sitext", "body-regular-14px-regular", "global-text-primary", "sitext-hover-cursor" };

        /// <summary>
        /// One batch kind. Referencia is matched against the screen's main type and also fetches
        /// the screen object. Campo and CampoAlternativo are the field names given to ColetaClubes,
        /// and Rotulo picks the idle caption.
        /// </summary>
        private sealed class Tipo
        {
            public string Referencia;
            public string Campo;
            public string CampoAlternativo;
            public Func<Textos, string> Rotulo;
        }

        private static readonly Tipo Liga = new()
        {
            Referencia = "CompReference",
            Campo = "TeamList",
            Rotulo = t => t.BaixarLiga,
        };

        /// <summary>
        /// Nation screens give DivisionList as the alternative field, while leagues leave it null.
        /// </summary>
        private static readonly Tipo Pais = new()
        {
            Referencia = "NationReference",
            Campo = "ClubListNation",
            CampoAlternativo = "DivisionList",
            Rotulo = t => t.BaixarPais,
        };

        /// <summary>
        /// Earliest unscaled time for the next header search; an exception in Update pushes it 5
        /// seconds ahead.
        /// </summary>
        private float _proximaBusca;
        private VisualElement _botao;
        private Label _rotulo;
        /// <summary>
        /// Kind of the screen now shown, re-read on each search; null on other screens, which
        /// leaves the idle label empty.
        /// </summary>
        private Tipo _tipoTela;

        private enum Etapa { Parado, Lendo, Verificando, Confirmar, Baixando, Recarregando, Resultado }

        private Etapa _etapa = Etapa.Parado;
        private Tipo _tipoLote;
        private ColetaClubes _coleta;
        /// <summary>
        /// Written by background tasks and read on the main thread, hence volatile; null means the
        /// task has not finished yet.
        /// </summary>
        private volatile Plano _plano;
        private volatile Resultado _resultado;
        private volatile string _andamento;
        /// <summary>
        /// Deadline shared by Confirmar and Resultado, which are never active at the same time.
        /// </summary>
        private float _prazo;
        private CancellationTokenSource _cancelar;
        private readonly RecarregarGraficos _recarga = new RecarregarGraficos();
        private Formato _formato;

        /// <summary>
        /// Order matters here: texts are refreshed before any label is built, and a button rebuilt
        /// by AtualizarTela gets its label in the same frame.
        /// </summary>
        private void Update()
        {
            try
            {
                Textos.Atualizar();
                AtualizarTela();
                Avancar();
                AtualizarRotulo();
            }
            catch (Exception ex)
            {
                Plugin.Registro.LogError($"botao de lote: {ex}");
                // This backoff only delays the header search, because an attached button makes
                // AtualizarTela return before the time check.
                _proximaBusca = Time.unscaledTime + 5f; // não repete o erro a cada quadro
            }
        }

        private void AtualizarTela()
        {
            // A button still attached to a panel means the screen is unchanged, so no rescan
            // happens.
            if (_botao != null && _botao.panel != null)
            {
                return;
            }

            _botao = null;
            MenuFormato.FecharSeSumiu(); // trocou de tela com o menu aberto

            if (Time.unscaledTime < _proximaBusca)
            {
                return;
            }
            // While no button is attached, the search runs at most twice a second, since each
            // search walks every UIDocument tree.
            _proximaBusca = Time.unscaledTime + 0.5f;

            var tipo = TelaAtual.TipoPrincipal();
            _tipoTela = tipo == Liga.Referencia ? Liga
                      : tipo == Pais.Referencia ? Pais
                      : null;
            if (_tipoTela == null)
            {
                return;
            }

            foreach (var doc in FindObjectsOfType<UIDocument>())
            {
                var raiz = doc.rootVisualElement;
                if (raiz == null)
                {
                    continue;
                }

                // Finds a bracketed tag with a number, for example "(Comp: 42)" or "( X：7 )" with
                // a full-width colon. The tag must be 1 to 8 letters, so "(U21: 5)" does not
                // match.
                var textoId = Arvore.Procurar(raiz,
                    e => RegexId.IsMatch(e.TryCast<TextElement>()?.text ?? ""));

                if (textoId == null)
                {
                    continue;
                }

                // A document with the ID text but no wide row is skipped, and the next document is
                // tried.
                var (linha, depois) = LinhaDoCabecalho(textoId);
                if (linha == null)
                {
                    continue;
                }

                // Stops a second button from appearing when this row already has one that _botao
                // no longer points to.
                if (Arvore.Procurar(linha, e => e.name == NomeBotao) != null)
                {
                    return;
                }

                Montar(linha, depois);
                Plugin.Registro.LogInfo($"botao de lote adicionado ({_tipoTela.Referencia})");
                return;
            }
        }

        /// <summary>
        /// Walks up at most 15 ancestors and returns the first one laid out as a row and wider than
        /// 600 px. It also returns that row's child on the path, so the button lands right after
        /// it. Example: text → box (200 px) → row (800 px) gives (row, box). Returns (null, null)
        /// when no ancestor fits.
        /// </summary>
        private static (VisualElement linha, VisualElement depoisDe) LinhaDoCabecalho(VisualElement textoId)
        {
            // A linha é a linha inteira do cabeçalho: horizontal e da largura da caixa.
            VisualElement depoisDe = textoId;
            var atual = textoId.hierarchy.parent;
            for (var nivel = 0; nivel < 15 && atual != null; nivel++, atual = atual.hierarchy.parent)
            {
                if (atual.resolvedStyle.flexDirection == FlexDirection.Row
                    && atual.worldBound.width > 600)
                {
                    return (atual, depoisDe);
                }

                depoisDe = atual;
            }

            return (null, null);
        }

        private void Montar(VisualElement linha, VisualElement depoisDe)
        {
            var botao = new Button { name = NomeBotao };
            botao.ClearClassList();
            foreach (var c in ClassesBotao)
            {
                botao.AddToClassList(c);
            }
            botao.style.alignSelf = Align.Center;
            botao.style.marginLeft = 16;
            botao.style.flexShrink = 0;
            botao.tooltip = Textos.Atual.DicaLote;

            var rotulo = new Label();
            rotulo.ClearClassList();
            foreach (var c in ClassesTexto)
            {
                rotulo.AddToClassList(c);
            }
            botao.Add(rotulo);

            // The element inserted into the row is the one Marca.Aplicar returns, not the button
            // itself.
            var aviso = Marca.Aplicar(botao, rotulo);

            botao.clicked += new Action(Clicar);
            linha.hierarchy.Insert(linha.hierarchy.IndexOf(depoisDe) + 1, aviso);
            // Kept so AtualizarTela can tell from its panel when the screen dropped it.
            _botao = botao;
            _rotulo = rotulo;
        }

        private void Clicar()
        {
            // A faixa do aviso também cobre este botão, e o clique dela não devia
            // ser lido como uma tentativa de baixar.
            if (Marca.CliqueNoLink())
            {
                return;
            }

            // Clicks during Lendo, Verificando and Recarregando do nothing.
            switch (_etapa)
            {
                case Etapa.Parado:
                case Etapa.Resultado:
                    if (MenuFormato.Aberto)
                    {
                        MenuFormato.Fechar(); // o mesmo clique que fechou, não abre de novo
                        break;
                    }

                    MenuFormato.Abrir(_botao, formato => Comecar(formato));
                    break;
                case Etapa.Confirmar:
                    Baixar();
                    break;
                case Etapa.Baixando:
                    // This only requests cancellation; the step stays Baixando until ExecutarAsync
                    // stores a result.
                    _cancelar?.Cancel();
                    _andamento = Textos.Atual.Cancelando;
                    break;
            }
        }

        private void Comecar(Formato formato)
        {
            // The menu callback can arrive after the step has moved on, so it only acts when idle
            // or showing a result.
            if (_etapa != Etapa.Parado && _etapa != Etapa.Resultado)
            {
                return;
            }

            _formato = formato;

            // Without the screen object the click does nothing and the step stays unchanged.
            var tela = TelaAtual.Objeto(_tipoTela.Referencia);
            if (tela == null)
            {
                return;
            }

            _tipoLote = _tipoTela;
            // Both must be cleared, because Verificando waits for _plano and Baixando waits for
            // _resultado to become non-null. Values left from the last batch would end those steps
            // at once.
            _resultado = null;
            _plano = null;
            _coleta = new ColetaClubes(TypedValue.CreateCopyFrom(tela), _tipoLote.Campo, _tipoLote.CampoAlternativo);
            _etapa = Etapa.Lendo;
        }

        /// <summary>
        /// Runs every frame. Each step polls its work or checks a deadline, and moves on only when
        /// that is done.
        /// </summary>
        private void Avancar()
        {
            switch (_etapa)
            {
                case Etapa.Lendo:
                    _coleta.Acompanhar();
                    if (_coleta.Situacao == ColetaClubes.Estado.Falhou)
                    {
                        Terminar(Resultado.Erro(Textos.Atual.ErroLerClubes));
                    }
                    else if (_coleta.Situacao == ColetaClubes.Estado.Pronto)
                    {
                        var ids = _coleta.ClubeIds.Select(id => id.ToString()).ToList();
                        _etapa = Etapa.Verificando;
                        _ = VerificarAsync(ids);
                    }
                    break;
                case Etapa.Verificando:
                    // Read once into a local, because another thread writes _plano.
                    var pronto = _plano;
                    if (pronto != null)
                    {
                        if (pronto.Resultado != null)
                        {
                            // Nada a baixar. Se algo foi movido, o jogo ainda precisa recarregar.
                            _resultado = pronto.Resultado;
                            // When the reload doesn't start, the result is shown at once.
                            if (pronto.Movidos > 0 && _recarga.Iniciar(Instalador.UltimaPastaKits))
                            {
                                _etapa = Etapa.Recarregando;
                            }
                            else
                            {
                                Terminar(pronto.Resultado);
                            }
                        }
                        else
                        {
                            _etapa = Etapa.Confirmar;
                            _prazo = Time.unscaledTime + TempoConfirmacao;
                        }
                    }
                    break;
                case Etapa.Confirmar:
                    // Example: a plan ready at t=100 s gives _prazo=115. With no click by then,
                    // nothing is downloaded.
                    if (Time.unscaledTime > _prazo)
                    {
                        _etapa = Etapa.Parado; // sem clique não baixa, o padrão é o mais seguro
                        // The lifted comparison is false when _plano is null, so no reload starts.
                        if (_plano?.Movidos > 0 && _recarga.Iniciar(Instalador.UltimaPastaKits))
                        {
                            _resultado = Resultado.Ok(Textos.Atual.Organizados);
                            _etapa = Etapa.Recarregando;
                        }
                    }
                    break;
                case Etapa.Baixando:
                    var r = _resultado;
                    if (r != null)
                    {
                        // A run that wrote zero kits skips the reload and goes straight to the
                        // result.
                        if (r.KitsGravados > 0 && _recarga.Iniciar(Instalador.UltimaPastaKits))
                        {
                            _etapa = Etapa.Recarregando;
                        }
                        else
                        {
                            Terminar(r);
                        }
                    }
                    break;
                case Etapa.Recarregando:
                    if (_recarga.Acompanhar())
                    {
                        Terminar(_resultado);
                    }
                    break;
                case Etapa.Resultado:
                    if (Time.unscaledTime > _prazo)
                    {
                        _etapa = Etapa.Parado;
                    }
                    break;
            }
        }

        private async Task VerificarAsync(System.Collections.Generic.List<string> ids)
        {
            // ConfigureAwait(false) lets the continuation run off Unity's main thread, so
            // PrepararAsync doesn't hold up the frame that started it.
            await Task.Delay(1).ConfigureAwait(false); // para a chamada retornar antes do trabalho começar
            _plano = await Instalador.PrepararAsync(ids, _formato);
        }

        private void Baixar()
        {
            var plano = _plano;
            if (plano == null)
            {
                return;
            }

            _cancelar = new CancellationTokenSource();
            var token = _cancelar.Token;
            // The progress shows 0 of the pending count until the first message arrives.
            _andamento = string.Format(Textos.Atual.Baixando, 0, plano.Pendentes.Count);
            _etapa = Etapa.Baixando;
            _ = ExecutarAsync(plano, token);
        }

        private async Task ExecutarAsync(Plano plano, CancellationToken token)
        {
            await Task.Delay(1).ConfigureAwait(false); // o mesmo motivo da verificação
            // The progress callback only swaps a string, and the label picks it up on the next
            // frame.
            _resultado = await Instalador.ExecutarAsync(plano, m => _andamento = m, token);
        }

        private void Terminar(Resultado resultado)
        {
            _resultado = resultado;
            _etapa = Etapa.Resultado;
            // After TempoResultado seconds, Avancar returns to Parado.
            _prazo = Time.unscaledTime + TempoResultado;
        }

        private void AtualizarRotulo()
        {
            if (_rotulo == null || _botao?.panel == null)
            {
                return;
            }

            var t = Textos.Atual;
            var texto = _etapa switch
            {
                Etapa.Lendo => t.LendoClubes,
                Etapa.Verificando => t.Verificando,
                Etapa.Confirmar => TextoConfirmacao(_plano),
                Etapa.Baixando => string.Format(t.CliqueCancelar, _andamento),
                Etapa.Recarregando => t.AtualizandoJogo,
                Etapa.Resultado => TextoResultado(_resultado),
                _ => _tipoTela?.Rotulo(t) ?? "",
            };

            // Assigning only on change avoids touching the element every frame.
            if (_rotulo.text != texto)
            {
                _rotulo.text = texto;
            }
        }

        private static string TextoConfirmacao(Plano plano)
        {
            if (plano == null)
            {
                return "";
            }

            var t = Textos.Atual;

            // Fills placeholders 0, 1 and 2 of Confirmar with the kit count, the club count and
            // the download size.
            return string.Format(t.Confirmar, t.Kits(plano.Pendentes.Count), t.Clubes(plano.ClubesPendentes), Tamanho(plano.Bytes));
        }

        private static string TextoResultado(Resultado r)
        {
            if (r == null)
            {
                return "";
            }

            // Only a success gets a check mark; errors show their message as it is.
            return r.Tipo == TipoResultado.Ok ? "✓ " + r.Mensagem : r.Mensagem;
        }

        private static string Tamanho(long bytes)
        {
            var mb = bytes / 1048576.0;
            // Examples: 3,500,000 bytes is 3.34 MB, shown as "3 MB". 800,000 bytes is under 1 MB,
            // so it becomes 781 KB by whole division. 500 bytes gives 0 KB, raised to "1 KB".
            return mb >= 1 ? $"{mb:0} MB" : $"{Math.Max(1, bytes / 1024)} KB";
        }
    }
}
