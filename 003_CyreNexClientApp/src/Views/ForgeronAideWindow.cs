/*
 * Builds an Avalonia chat window that sends each operator question, together with the screen
 * context, to ForgeronAideClient and shows the reply as bubbles in a scrolling log. Each send
 * disables the button, starts a server job, and polls it every 1200 ms. While the job runs, the
 * window shows progress and partial text; when it ends, it shows the final text or the error. If
 * the finished job carries a proposal, a card is appended whose Confirm and Cancel buttons call
 * the client with the proposal id. _cts and _jobId are shared with the Closed handler, so closing
 * the window stops polling and cancels the running job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views;

/// <summary>
/// Forgeron — fenêtre "Aide" : chat orienté écran. Forgeron reçoit le contexte de
/// l'écran (module + enregistrement + filtres), répond, et peut proposer une action
/// que l'opérateur confirme ou annule.
/// </summary>
public sealed partial class ForgeronAideWindow : Window
{
    /// <summary>
    /// Screen context given at construction; its labels and filters feed the title and header, and
    /// it is passed to every StartAsync call.
    /// </summary>
    private readonly ForgeronEcran _ecran;
    private readonly TextBox _input;
    private readonly StackPanel _log;
    private readonly ScrollViewer _scroll;
    /// <summary>
    /// One id per window instance, 32 hex digits without dashes ("N" format), sent with every
    /// question from this window.
    /// </summary>
    private readonly string _session = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Token source of the current polling loop; replaced on each send and cancelled when the
    /// window closes.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Id of the job being polled; set only between a successful start and the finally block of
    /// EnvoyerAsync, so Closed cancels a server job only while one is pending.
    /// </summary>
    private string? _jobId;

    public ForgeronAideWindow(ForgeronEcran ecran)
    {
        _ecran = ecran;
        Title = "Forgeron — " + (string.IsNullOrWhiteSpace(ecran.ModuleLabel) ? "aide" : ecran.ModuleLabel);
        Width = 560; Height = 640; MinWidth = 420; MinHeight = 420;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = Brush.Parse("#F4F6F8");

        // Example: module "Factures", record "F-12" and filters {statut: ouvert} give "Écran :
        // Factures  ·  Sélection : F-12  ·  Filtres : statut=ouvert"; an empty module shows "—",
        // and null or empty filters add nothing.
        string contexte = "Écran : " + (string.IsNullOrWhiteSpace(ecran.ModuleLabel) ? "—" : ecran.ModuleLabel)
            + (string.IsNullOrWhiteSpace(ecran.RecordLabel) ? "" : "  ·  Sélection : " + ecran.RecordLabel)
            + (ecran.Filters is { Count: > 0 } ? "  ·  Filtres : " + string.Join(", ", ecran.Filters.Select(kv => kv.Key + "=" + kv.Value)) : "");

        var entete = new Border
        {
            Background = Brush.Parse("#0F2A47"),
            Padding = new Avalonia.Thickness(16, 12),
            Child = new StackPanel
            {
                Spacing = 2,
                Children =
                {
                    new TextBlock { Text = "🔨 Forgeron — aide de cet écran", Foreground = Brushes.White, FontWeight = FontWeight.Bold, FontSize = 15 },
                    new TextBlock { Text = contexte, Foreground = Brush.Parse("#7DC3FF"), FontSize = 11, TextWrapping = TextWrapping.Wrap },
                    new TextBlock { Text = "IA locale du serveur : rien ne quitte votre entreprise. Vos droits habituels s'appliquent ; toute modification demande votre confirmation.", Foreground = Brush.Parse("#B8C7D9"), FontSize = 10, TextWrapping = TextWrapping.Wrap },
                },
            },
        };

        _scroll = new ScrollViewer
        {
            Content = new Border
            {
                Padding = new Avalonia.Thickness(14),
                Child = _log = new StackPanel { Spacing = 8 },
            },
        };

        _input = new TextBox { AcceptsReturn = false, PlaceholderText = "Que voulez-vous savoir ou faire sur cet écran ?", MinHeight = 38 };
        _send = new Button { Content = "Envoyer", Padding = new Avalonia.Thickness(16, 6), Background = Brush.Parse("#D17B3F"), Foreground = Brushes.White };
        var barreSaisie = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Avalonia.Thickness(12),
        };
        barreSaisie.Children.Add(_input);
        Grid.SetColumn(_send, 1);
        _send.Margin = new Avalonia.Thickness(8, 0, 0, 0);
        barreSaisie.Children.Add(_send);

        // Three rows: header and input bar take their natural height, and the log fills the space
        // between them.
        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Children =
            {
                entete,
                _scroll.Also(s => Grid.SetRow(s, 1)),
                barreSaisie.Also(b => Grid.SetRow(b, 2)),
            },
        };

        _send.Click += async (_, _) => await EnvoyerAsync();
        _input.KeyDown += async (_, e) =>
        {
            // Handled is set so the TextBox does not process Enter further once the send has been
            // triggered.
            if (e.Key == Avalonia.Input.Key.Enter) { e.Handled = true; await EnvoyerAsync(); }
        };
        // The cancel request to the server is fire-and-forget; its result is discarded because the
        // window is already gone.
        Closed += (_, _) => { _cts?.Cancel(); if (_jobId != null) _ = ForgeronAideClient.CancelJobAsync(_jobId); };
        Opened += (_, _) => _input.Focus();

        Note("Posez votre question ou décrivez ce que vous voulez faire : Forgeron voit l'écran et la sélection indiqués ci-dessus.");
    }

    /// <summary>
    /// User text gets the darker foreground unless couleur overrides it.
    /// </summary>
    private void Note(string texte, bool user = false, string? couleur = null) =>
        Ajouter(new SelectableTextBlock
        {
            Text = texte, TextWrapping = TextWrapping.Wrap, FontSize = 13,
            Foreground = Brush.Parse(couleur ?? (user ? "#0F2A47" : "#1B2733")),
            FontStyle = user ? FontStyle.Normal : FontStyle.Normal,
        }, user);

    /// <summary>
    /// User bubbles are blue and right-aligned, Forgeron bubbles white and left-aligned. The scroll
    /// is posted at Background priority so it runs after higher-priority layout work has taken the
    /// new bubble into account.
    /// </summary>
    private Border Ajouter(Control c, bool user = false)
    {
        var bulle = new Border
        {
            Background = Brush.Parse(user ? "#DCEBFA" : "#FFFFFF"),
            CornerRadius = new Avalonia.CornerRadius(10),
            Padding = new Avalonia.Thickness(12),
            HorizontalAlignment = user ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            MaxWidth = 520,
            Child = c,
        };
        _log.Children.Add(bulle);
        Avalonia.Threading.Dispatcher.UIThread.Post(() => _scroll.ScrollToEnd(), Avalonia.Threading.DispatcherPriority.Background);
        return bulle;
    }

    private async Task EnvoyerAsync()
    {
        string question = _input.Text?.Trim() ?? "";
        // A disabled button means a request is still in progress, so pressing Enter during a reply
        // does not start a second job.
        if (string.IsNullOrWhiteSpace(question) || !_send.IsEnabled) return;
        _input.Text = "";
        _send.IsEnabled = false;
        Note(question, user: true);

        var reponse = new SelectableTextBlock { Text = "⏳ Envoi de la demande…", FontSize = 12, Foreground = Brush.Parse("#5A6675"), TextWrapping = TextWrapping.Wrap };
        // Hidden until partial or final text arrives, while reponse carries the status line.
        var texte = new SelectableTextBlock { Text = "", FontSize = 13, TextWrapping = TextWrapping.Wrap, IsVisible = false, Foreground = Brush.Parse("#1B2733") };
        var bulleReponse = new StackPanel { Spacing = 6, Children = { reponse, texte } };
        Ajouter(bulleReponse, user: false);

        // Cancelling the previous token ends any earlier loop still waiting before a new one
        // starts.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var jeton = _cts.Token;

        try
        {
            var demarre = await ForgeronAideClient.StartAsync(question, _session, _ecran, jeton);
            // A null result means the job did not start; the client's LastError is shown when it
            // has one.
            if (demarre == null)
            {
                reponse.Text = "⚠ " + (ForgeronAideClient.LastError ?? "Forgeron n'est pas disponible pour l'instant.");
                return;
            }
            _jobId = demarre.Value.jobId;

            // Counts consecutive failed polls and is reset by any successful one. Fifteen failures
            // at 1200 ms each give up after about 18 s, plus request time.
            int tentativesPerdues = 0;
            while (!jeton.IsCancellationRequested)
            {
                await Task.Delay(1200, jeton);
                var job = await ForgeronAideClient.GetAsync(_jobId, jeton);
                if (job == null)
                {
                    if (++tentativesPerdues >= 15) { reponse.Text = "⚠ " + (ForgeronAideClient.LastError ?? "Connexion perdue."); break; }
                    continue;
                }
                tentativesPerdues = 0;

                if (string.Equals(job.Status, "running", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the latest progress message is shown; partial text replaces the
                    // previous partial each poll.
                    reponse.Text = "⏳ " + (job.Progress is { Count: > 0 } p ? p[^1] : "Forgeron réfléchit…");
                    if (!string.IsNullOrWhiteSpace(job.Partial)) { texte.IsVisible = true; texte.Text = job.Partial; }
                    continue;
                }

                // Any status other than running ends the loop. The status line is removed, and
                // anything but "done" shows the job's error in its place.
                bulleReponse.Children.Remove(reponse);
                texte.IsVisible = true;
                if (!string.Equals(job.Status, "done", StringComparison.OrdinalIgnoreCase))
                {
                    texte.Text = "⚠ " + (job.Error ?? "Forgeron n'a pas pu terminer.");
                    break;
                }
                texte.Text = job.Text ?? "";

                if (job.Proposal is { } p2)
                {
                    bulleReponse.Children.Add(CarteProposition(p2));
                }
                break;
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { reponse.Text = "⚠ " + ex.Message; }
        finally
        {
            // Clearing _jobId here keeps Closed from cancelling a job that has already ended.
            // Refocusing is posted so it runs after the button is re-enabled.
            _jobId = null;
            _send.IsEnabled = true;
            Avalonia.Threading.Dispatcher.UIThread.Post(() => _input.Focus());
        }
    }

    /// <summary>
    /// Lines starting with "+ " are green and lines starting with "− " are red, both in monospace;
    /// all other lines use the default font and colour.
    /// </summary>
    internal static Control CarteProposition(ForgeronAideProposal p)
    {
        var lignes = new StackPanel { Spacing = 2 };
        foreach (string ligne in p.Lines)
        {
            bool avant = ligne.StartsWith("+ "), apres = ligne.StartsWith("− ");
            lignes.Children.Add(new SelectableTextBlock
            {
                Text = ligne, FontSize = 12, TextWrapping = TextWrapping.Wrap,
                Foreground = Brush.Parse(avant ? "#1E7B34" : apres ? "#B03A2E" : "#1B2733"),
                FontFamily = (avant || apres) ? new FontFamily("Consolas,monospace") : FontFamily.Default,
            });
        }

        var resultat = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, IsVisible = false };
        var confirmer = new Button { Content = "Confirmer", Background = Brush.Parse("#1E7B34"), Foreground = Brushes.White, Padding = new Avalonia.Thickness(14, 6) };
        var annuler = new Button { Content = "Annuler", Padding = new Avalonia.Thickness(14, 6) };
        var boutons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { confirmer, annuler } };

        confirmer.Click += async (_, _) =>
        {
            // Both buttons are disabled before awaiting so a second click cannot confirm twice.
            // Success requires ok and applique to both be true.
            boutons.IsEnabled = false;
            resultat.IsVisible = true; resultat.Text = "⏳ Exécution…";
            var (ok, applique, message) = await ForgeronAideClient.ConfirmAsync(p.Id);
            resultat.Text = (ok && applique ? "✔ " : "✖ ") + message;
            resultat.Foreground = Brush.Parse(ok && applique ? "#1E7B34" : "#B03A2E");
            // Hiding the buttons leaves each card with a single decision.
            boutons.IsVisible = false;
        };
        annuler.Click += async (_, _) =>
        {
            boutons.IsEnabled = false;
            // The result of the cancel call is not read; the message is shown once the call
            // returns.
            await ForgeronAideClient.CancelActionAsync(p.Id);
            resultat.IsVisible = true; resultat.Text = "Annulé : rien n'a été modifié.";
            boutons.IsVisible = false;
        };

        return new Border
        {
            Background = Brush.Parse("#FFF8EC"),
            BorderBrush = Brush.Parse("#D17B3F"),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(8),
            Padding = new Avalonia.Thickness(10),
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock { Text = p.Title, FontWeight = FontWeight.Bold, FontSize = 13, TextWrapping = TextWrapping.Wrap },
                    new ScrollViewer { MaxHeight = 260, Content = lignes },
                    boutons,
                    resultat,
                },
            },
        };
    }
}

internal static class ForgeronExtensions
{
    /// <summary>
    /// Runs f on obj and returns the same object, so Grid.SetRow can be applied inside a collection
    /// initializer.
    /// </summary>
    public static T Also<T>(this T obj, Action<T> f) { f(obj); return obj; }
}
