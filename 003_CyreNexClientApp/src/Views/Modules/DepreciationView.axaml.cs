/*
 * Provides the depreciation screen's run-history row template and its handler for posting one
 * month's depreciation. The static template builds each history row in code and binds its five
 * cells to row properties by name. OnRun refuses to post a future month or any month the last
 * preview did not find something to depreciate in, and asks for confirmation with an extra warning
 * in two risky cases. Only then does it call the API. Afterwards it reloads the screen and puts
 * back the outcome message that the reload clears. It shares the _busy, _apercu, _runs and _assets
 * fields with the rest of the class.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Tenant.Domain.Entities;


namespace CyreNex.Client.App.Views.Modules
{
    public partial class DepreciationView : UserControl
    {
        /// <summary>
        /// Une ligne du journal des mois passés : période · libellé · date · immobilisations · montant.
        /// </summary>
        private static readonly FuncDataTemplate<DepreciationRunRow> RunRowTemplate = new((row, _) =>
        {
            // Only the bottom edge is drawn, so stacked rows read as lines separated by a rule;
            // the brush is null if there is no application or no BorderBrush resource.
            var border = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = Application.Current?.FindResource("BorderBrush") as IBrush,
            };
            // Only the label column stretches; period, date, asset count and total keep fixed
            // widths so the columns line up from row to row.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("110,*,190,200,200"),
                Height = 40,
            };
            border.Child = grid;

            var period = new TextBlock
            {
                Margin = new Thickness(14, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Consolas, monospace"),
            };
            // Bindings use string paths resolved against the row's DataContext at runtime, so
            // renaming a DepreciationRunRow property leaves its cell blank rather than failing to
            // compile.
            period.Bind(TextBlock.TextProperty, new Binding("Period"));
            Grid.SetColumn(period, 0);
            grid.Children.Add(period);

            var label = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            Grid.SetColumn(label, 1);
            grid.Children.Add(label);

            var posted = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            posted.Bind(TextBlock.TextProperty, new Binding("PostedAt"));
            Grid.SetColumn(posted, 2);
            grid.Children.Add(posted);

            var assets = new TextBlock
            {
                Margin = new Thickness(0, 0, 12, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            assets.Bind(TextBlock.TextProperty, new Binding("AssetsText"));
            Grid.SetColumn(assets, 3);
            grid.Children.Add(assets);

            var total = new TextBlock
            {
                Margin = new Thickness(0, 0, 14, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.Bold,
                Foreground = new SolidColorBrush(0xFFE67E22),
            };
            total.Bind(TextBlock.TextProperty, new Binding("TotalText"));
            Grid.SetColumn(total, 4);
            grid.Children.Add(total);

            return border;
        });

        /// <summary>
        /// Passe le mois choisi en comptabilité, après confirmation : seulement si l'aperçu de ce même
        /// mois a trouvé un montant à amortir, et jamais pour un mois futur.
        /// </summary>
        private async void OnRun(object? sender, RoutedEventArgs e)
        {
            // The flag stops a second run from starting while an earlier call is still awaiting
            // the API.
            if (_busy) return;
            var (annee, mois) = SelectedPeriod();
            var label = MonthLabel(annee, mois);
            HideError();
            // The future-month check comes first, so its specific message wins over the generic
            // no-amount message below.
            if (IsFuture(annee, mois))
            {
                ShowError(Cap(label) + " est dans le futur : on ne peut pas encore l'amortir.");
                return;
            }
            var (apercuKey, apercuEtat) = _apercu;
            // The preview is kept as a period key plus a state, and the run is allowed only when
            // both match. For example, previewing March and then selecting April gives different
            // keys and is refused even if April has amounts.
            if (apercuKey != DepreciationCalculator.PeriodKey(annee, mois) || apercuEtat != EtatApercu.AAmortir)
            {
                ShowError("Rien à passer pour " + label + " : l'aperçu n'a trouvé aucun montant à amortir.");
                return;
            }
            // The confirmation dialog needs an owner window; outside a Window the handler returns
            // without any message.
            if (TopLevel.GetTopLevel(this) is not Window owner) return;

            var message = "Passer l'amortissement " + FrenchText.De(label)
                + " ?\n\nUne écriture sera créée au journal général (DT 6600 Amortissement / CT 1599 Amortissement cumulé) et le cumul de chaque immobilisation sera augmenté. Ce mois ne pourra pas être passé une deuxième fois.";
            var latest = LatestRunPeriod();
            // The else-if makes the two warnings exclusive, with the empty-history case checked
            // first; the second fires when, for example, March is chosen after May was already
            // posted.
            if (_runs.Count == 0 && _assets.Any(a => a.AccumulatedDepreciation > 0))
            {
                message += "\n\n⚠ Aucun mois n'a encore d'écriture, mais des immobilisations ont déjà un amortissement cumulé (ancien bouton ou saisie à la main). Si ce mois y est déjà compris, ne le repasse pas : il serait compté deux fois.";
            }
            else if (latest.HasValue && new DateTime(annee, mois, 1) < latest.Value)
            {
                message += "\n\n⚠ Un mois plus récent (" + MonthLabel(latest.Value.Year, latest.Value.Month)
                    + ") est déjà passé. Rattraper un mois antérieur est permis : vérifie seulement qu'il n'est pas déjà compris dans le cumul.";
            }

            var confirmed = await new ConfirmDialog("Amortissement du mois", message, "Passer l'amortissement", "Annuler")
                .ShowDialog<bool>(owner);
            if (!confirmed) return;

            _busy = true;
            RunButton.IsEnabled = false;
            try
            {
                var result = await _api.RunDepreciationAsync(annee, mois, false);
                // If the API returns no result or no message, a locally built confirmation text is
                // shown instead.
                StatusText.Text = "✓ " + (result?.Message ?? "Amortissement " + FrenchText.De(label) + " passé.");
            }
            catch (Exception ex) { ShowError(Friendly(ex)); }
            finally { _busy = false; }

            // Le rechargement réinitialise le statut et le bandeau d'erreur : on les remet ensuite.
            var status = StatusText.Text;
            // The banner state and text are captured along with the status because LoadAsync
            // resets all three.
            var hadError = ErrorBanner.IsVisible;
            var errorText = ErrorText.Text;
            await LoadAsync(true);
            // A banner raised by the reload itself takes precedence; only otherwise is the run's
            // error or success message put back.
            if (!ErrorBanner.IsVisible)
            {
                if (hadError) ShowError(errorText ?? "");
                else StatusText.Text = status;
            }
        }
    }
}
