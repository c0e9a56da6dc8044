/*
 * Builds a social media post from the composer fields and the ticked accounts, validates it, and
 * uploads the image first if there is one. It then creates the post through the API and, depending
 * on the radio choice, publishes it at once, reports it as scheduled or reports it as a draft, and
 * reloads the post list. Editing fetches the full post as JSON and opens a modal window with
 * pre-filled fields, then hands the save step to EnregistrerEditionAsync. Both paths share the
 * _http client and use ComposerStatus as their single feedback line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using CyreNex.Client.App.Services;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Module « Réseaux sociaux » : un poste de création (titre, contenu, hashtags,
/// image, comptes connectés façon Postiz, date programmée OU « publier
/// maintenant ») + la liste des postes avec leur statut par plateforme.
/// </summary>
public partial class SocialMediaView : UserControl
{
    /// <summary>Case à cocher d'un compte connecté dans la liste du composeur.</summary>
    private FuncDataTemplate<object> AccountCheckTemplate => new((_, _) =>
    {
        // Each list item gets a new CheckBox bound by property name, so the item must expose
        // DisplayLabel, Id and IsChecked. The two-way IsChecked binding writes a tick back to the
        // item, which is the property Submit_Click filters on.
        var check = new CheckBox();
        check.Bind(ContentControl.ContentProperty, new Binding("DisplayLabel"));
        check.Bind(Control.TagProperty, new Binding("Id"));
        check.Bind(ToggleButton.IsCheckedProperty, new Binding("IsChecked") { Mode = BindingMode.TwoWay });
        check.Margin = new Thickness(0, 4, 0, 4);
        // If the theme has no such resource, the checkbox keeps its default foreground.
        if (this.TryFindResource("TextPrimaryBrush", out var brush))
            check.Foreground = brush as IBrush;
        return check;
    });

    /// <summary>
    /// Crée le post depuis le composeur, puis le publie tout de suite, le
    /// planifie ou le garde en brouillon selon le choix fait.
    /// </summary>
    private async void Submit_Click(object? sender, RoutedEventArgs e)
    {
        // Trim propagates null, and a title or content made only of spaces fails the check below.
        var title = ComposerTitle.Text?.Trim();
        var content = ComposerContent.Text?.Trim();
        var hashtags = ComposerHashtags.Text?.Trim();
        if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(content))
        {
            ComposerStatus.Text = "⚠ Titre et contenu requis.";
            return;
        }

        var accountIds = _accountChecklist.Where(c => c.IsChecked).Select(c => c.Id).ToList();
        if (accountIds.Count == 0)
        {
            ComposerStatus.Text = "⚠ Sélectionne au moins une plateforme.";
            return;
        }

        // A null value here means either an immediate publish or a draft, and the API receives a
        // null scheduledAt for both.
        DateTime? scheduledAtUtc = null;
        if (ScheduleRadio.IsChecked == true)
        {
            if (ScheduleDate.SelectedDate is null)
            {
                ComposerStatus.Text = "⚠ Choisis la date de publication.";
                return;
            }
            var day = ScheduleDate.SelectedDate.Value.Date;
            // If a day is chosen but no time, the post defaults to 09:00 local time on that day.
            var time = ScheduleTime.SelectedTime ?? TimeSpan.FromHours(9);
            var local = DateTime.SpecifyKind(day + time, DateTimeKind.Local);
            // The comparison is done in local time, before the UTC conversion, so a time even one
            // minute in the past is rejected.
            if (local < DateTime.Now)
            {
                ComposerStatus.Text = $"⚠ La date de publication ({local:yyyy-MM-dd HH:mm}) est déjà passée.";
                return;
            }
            scheduledAtUtc = local.ToUniversalTime();
        }

        // The button stays disabled during the requests to prevent a double submit. The finally
        // block re-enables it on every path, including the early returns inside the try.
        SubmitBtn.IsEnabled = false;
        ComposerStatus.Text = "⏳ Envoi...";
        try
        {
            List<string>? imageUrls = null;
            // The image is uploaded before the post is created, so an upload failure throws into
            // the catch block and no post is sent.
            if (_image != null)
                imageUrls = new List<string> { await TeleverserImageAsync(_image) };

            // The anonymous object is serialized as the JSON body, and the null campaign and
            // source fields are sent explicitly.
            var body = new
            {
                title,
                content,
                accountIds,
                scheduledAt = scheduledAtUtc,
                hashtags,
                imageUrls,
                campaignId = (Guid?)null,
                sourceType = (string?)null,
                sourceRef = (string?)null,
            };
            var res = await _http.PostAsJsonAsync("/api/social/posts", body);
            if (!res.IsSuccessStatusCode)
            {
                var details = await ModuleFormParts.DescribeResponseAsync(res);
                ComposerStatus.Text = $"⚠ Publication non créée. {details}";
                return;
            }

            // The created post's Id is needed for the publish-now call below.
            var created = await res.Content.ReadFromJsonAsync<CreatePostResponse>();
            if (created == null)
            {
                ComposerStatus.Text = "⚠ Réponse vide.";
                return;
            }
            // The image is cleared only after the post exists, so a failed attempt keeps it for a
            // retry.
            _image = null;

            // Publishing is a second request. If it fails, the post has already been saved, and
            // the return skips the list reload.
            if (PublishNowRadio.IsChecked == true)
            {
                var pubRes = await _http.PostAsync($"/api/social/posts/{created.Id}/publish-now", null);
                if (!pubRes.IsSuccessStatusCode)
                {
                    var details = await ModuleFormParts.DescribeResponseAsync(pubRes);
                    ComposerStatus.Text = $"⚠ Publication enregistrée, mais l'envoi aux réseaux a échoué. {details}";
                    return;
                }
                var dto = await pubRes.Content.ReadFromJsonAsync<PublishResponse>();
                if (dto != null)
                {
                    // Each target produces one line: a published target shows its URL, and any
                    // other status shows its error message.
                    var lines = dto.Targets.Select(t => t.Status == "Published"
                        ? $"  ✓ {t.Platform} → {t.ExternalPostUrl}"
                        : $"  ✗ {t.Platform} : {t.ErrorMessage}");
                    ComposerStatus.Text = $"🚀 Publication terminée — statut : {StatusLabel(dto.Status).ToLowerInvariant()}\n{string.Join("\n", lines)}";
                }
            }
            else
            {
                // The UTC schedule is passed through Fuseau.Local before being formatted for the
                // message.
                ComposerStatus.Text = scheduledAtUtc.HasValue
                    ? $"📅 Publication planifiée pour le {Fuseau.Local(scheduledAtUtc.Value):yyyy-MM-dd à HH:mm}."
                    : "✓ Brouillon enregistré";
            }
            // The post list is reloaded only when no earlier branch has returned.
            await LoadPostsAsync();
        }
        catch (Exception ex)
        {
            ComposerStatus.Text = $"⚠ Erreur : {ex.Message}";
        }
        finally
        {
            SubmitBtn.IsEnabled = true;
        }
    }

    /// <summary>
    /// Ouvre un post existant dans une petite fenêtre de modification
    /// (résumé / titre / hashtags), pré-remplie avec le post courant.
    /// </summary>
    private async void Editer_Click(object? sender, RoutedEventArgs e)
    {
        // The button's Tag must hold the post's Guid, otherwise the click is ignored.
        if (sender is not Button btn || btn.Tag is not Guid id) return;
        // The dialog needs a Window as its owner, so nothing happens when the view is hosted in
        // another kind of top level.
        if (Avalonia.Controls.TopLevel.GetTopLevel(this) is not Window owner) return;
        try
        {
            // On recharge le post en entier (contenu, image, exclusions…) pour
            // ne perdre aucun champ au moment de l'enregistrement.
            var getRes = await _http.GetAsync($"/api/social/posts/{id}");
            if (!getRes.IsSuccessStatusCode)
            {
                ComposerStatus.Text = $"⚠ Lecture du post impossible : HTTP {(int)getRes.StatusCode}";
                return;
            }
            // The document is disposed when the method ends, which happens after the dialog closes
            // because ShowDialog is awaited.
            using var doc = JsonDocument.Parse(await getRes.Content.ReadAsStringAsync());

            var titre = new TextBox { Text = JString(doc, "title"), Watermark = "Titre" };
            var contenu = new TextBox
            {
                Text = JString(doc, "content"), Watermark = "Contenu",
                AcceptsReturn = true, MinHeight = 160, TextWrapping = TextWrapping.Wrap,
            };
            var hashtags = new TextBox { Text = JString(doc, "hashtags"), Watermark = "#motsclics" };
            var erreur = new TextBlock { Foreground = Brush.Parse("#E74C3C"), FontSize = 12, TextWrapping = TextWrapping.Wrap };
            var annuler = new Button { Content = "Annuler", Classes = { "ghost" } };
            var enregistrer = new Button { Content = "Enregistrer", Classes = { "primary" } };

            var dlg = new Window
            {
                Title = "Modifier le post",
                Width = 560, Height = 460,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel
                {
                    Margin = new Avalonia.Thickness(24),
                    Spacing = 12,
                    Children =
                    {
                        titre,
                        contenu,
                        hashtags,
                        erreur,
                        new StackPanel
                        {
                            Orientation = Avalonia.Layout.Orientation.Horizontal,
                            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                            Spacing = 10,
                            Children = { annuler, enregistrer },
                        },
                    },
                },
            };
            annuler.Click += (_, _) => dlg.Close();
            // The field values are read and trimmed when Enregistrer is clicked, not when the
            // dialog opens. The dialog and the error text block are passed along with them.
            enregistrer.Click += async (_, _) => await EnregistrerEditionAsync(id, dlg,
                titre.Text?.Trim(), contenu.Text?.Trim(), hashtags.Text?.Trim(), erreur);

            // Awaiting the dialog keeps this method running until the window is closed.
            await dlg.ShowDialog(owner);
        }
        catch (Exception ex)
        {
            ComposerStatus.Text = $"⚠ Erreur : {ex.Message}";
        }
    }
}
