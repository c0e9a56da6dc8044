/*
 * Loads the text-message journal and handles the single send, retry and bulk send actions.
 * LoadJournalAsync gets log entries from the API, filtered by the chosen status and the search
 * text, and turns each entry into a display row. It names the recipient from the loaded customer
 * list when it can. OnSendClick and OnBulkSend share the _busy flag, so neither can start while a
 * send is running. OnRetryClick disables only the button that was clicked. Each action that gets a
 * result from the API ends by awaiting RefreshAfterSendAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CyreNex.Client.App.Services;
using CyreNex.Shared.Sms;
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Module Texto.
///
/// Le texto part par la passerelle e-mail→SMS de l'opérateur du destinataire : on
/// choisit un MODÈLE, le message s'affiche, un clic envoie. La seule confirmation
/// possible est l'échec immédiat du relais — AUCUN accusé de réception n'existe avec
/// cette passerelle ("Texto envoyé…" signifie "remis à l'opérateur", jamais "reçu").
/// Chaque envoi est journalisé (SmsLog) ; le journal liste les textos envoyés.
/// </summary>
public partial class SmsView : UserControl
{
	private async Task LoadJournalAsync()
	{
		// The selected filter item's Tag holds the status. A missing or empty tag is passed as
		// null, so the list is not filtered by status.
		string? status = (StatusFilter.SelectedItem as ComboBoxItem)?.Tag?.ToString();
		var data = await _api.ListSmsAsync(status: string.IsNullOrEmpty(status) ? null : status,
			search: SearchBox.Text);
		// ToDictionary throws if two loaded customers share the same Id.
		var names = _customers.ToDictionary(c => c.Id, c => c.Name);
		var rows = data.Select(s =>
		{
			// When an entry has no customer id, or the id is not among the loaded customers, the
			// formatted destination number is shown instead.
			string who = s.CustomerId is { } id && names.TryGetValue(id, out string? n) ? n : Format10(s.ToNumber);
			string carrier = s.Carrier == SmsCarrier.Unknown ? "—" : CarrierLabel(s.Carrier.ToString());
			string detail = s.Status == SmsStatus.Failed ? (s.ErrorMessage ?? "Échec sans précision.") : "";
			IBrush color = s.Status switch { SmsStatus.Failed => Bad, SmsStatus.Pending => Wait, _ => Ok };
			// A row offers retry only after at least one attempt, and only if it failed or is
			// still pending ten minutes after SentAtUtc. For example, an entry sent at 14:00 UTC
			// and still pending qualifies at 14:11 but not at 14:09.
			bool retryable = s.Attempts >= 1 && (s.Status == SmsStatus.Failed
				|| (s.Status == SmsStatus.Pending && s.SentAtUtc < DateTime.UtcNow.AddMinutes(-10)));
			// The send time is converted to local time and shown to the minute.
			return new SmsRow(s.Id, s.SentAtUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm"), who, carrier,
				s.Body, StatutFr(s.Status), color, detail, retryable);
		}).ToList();
		SmsList.ItemsSource = rows;
		JournalEmpty.IsVisible = rows.Count == 0;
		JournalCount.Text = $"{rows.Count} texto(s)";
	}

	// ---- Envoyer ----

	private async void OnSendClick(object? sender, RoutedEventArgs e)
	{
		if (_busy) return;
		string message = BodyBox.Text?.Trim() ?? "";
		var customer = SelectedCustomer;
		string? carrier = SelectedCarrierTag;
		// Without a selected customer, both a typed number and a chosen carrier are required. With
		// a customer, a carrier is required only when the customer's stored carrier is Unknown.
		if (string.IsNullOrEmpty(message)) { Show(ResultText, "Écrivez un message.", Bad); return; }
		if (customer is null)
		{
			if (string.IsNullOrWhiteSpace(ToBox.Text))
			{ Show(ResultText, "Saisissez un numéro ou choisissez un client.", Bad); return; }
			if (string.IsNullOrEmpty(carrier))
			{ Show(ResultText, "Choisissez l'opérateur du destinataire.", Bad); return; }
		}
		else if (customer.SmsCarrier == SmsCarrier.Unknown && string.IsNullOrEmpty(carrier))
		{
			Show(ResultText, $"L'opérateur de {customer.Name} est inconnu : choisissez-le ou indiquez-le dans sa fiche.", Bad);
			return;
		}
		var template = (TemplateCombo.SelectedItem as ComboBoxItem)?.Tag as SmsTemplate;
		// The typed number is sent only when no customer is selected. Otherwise the request
		// carries the customer id. Carrier stays null when none was chosen.
		var request = new SmsSendRequest(
			ToNumber: customer is null ? ToBox.Text!.Trim() : null,
			CustomerId: customer?.Id,
			Carrier: string.IsNullOrEmpty(carrier) ? null : carrier,
			Body: message,
			TemplateId: template?.Id);
		// The flag and the disabled button block a second send during the await. The finally block
		// restores both, whatever the outcome.
		_busy = true; SendBtn.IsEnabled = false;
		Show(ResultText, "Envoi en cours…", Brushes.Gray);
		try
		{
			var log = await _api.SendSmsAsync(request);
			// A relay failure comes back as a Failed log, not as an exception. In that case the
			// form keeps what was typed.
			if (log.Status == SmsStatus.Failed)
			{
				Show(ResultText, $"Échec : {log.ErrorMessage}", Bad);
				ToastService.Show($"Texto non envoyé : {log.ErrorMessage}", ToastKind.Error);
			}
			else
			{
				// Retour à l'état de repos : on prépare le prochain envoi.
				TemplateCombo.SelectedIndex = 0;
				BodyBox.Text = "";
				ToBox.Text = "";
				Show(ResultText, "Envoyé (remis à l'opérateur). Aucune confirmation de réception n'est possible avec cette passerelle.", Ok);
				ToastService.Show("Texto envoyé à la passerelle de l'opérateur.", ToastKind.Success);
			}
			// The refresh runs after both success and failure. It is skipped only when an
			// exception reaches the catch.
			await RefreshAfterSendAsync();
		}
		catch (Exception ex) { Show(ResultText, $"Refusé : {ex.Message}", Bad); ToastService.Show(ex.Message, ToastKind.Error); }
		finally { _busy = false; SendBtn.IsEnabled = true; }
	}

	// ---- Réessai ----

	/// <summary>Renvoie un texto en échec (ou resté en attente plus de 10 min).</summary>
	private async void OnRetryClick(object? sender, RoutedEventArgs e)
	{
		// The log id is carried in the button's Tag. Any other sender or tag is ignored.
		if (sender is not Button btn || btn.Tag is not Guid logId) return;
		// After a result the button stays disabled. Only the catch block enables it again.
		btn.IsEnabled = false;
		try
		{
			var log = await _api.RetrySmsAsync(logId);
			if (log.Status == SmsStatus.Failed)
				ToastService.Show($"Nouvel échec : {log.ErrorMessage}", ToastKind.Error);
			else
				ToastService.Show("Texto renvoyé à la passerelle de l'opérateur.", ToastKind.Success);
			await RefreshAfterSendAsync();
		}
		catch (Exception ex)
		{
			Fail($"Réessai refusé : {ex.Message}");
			btn.IsEnabled = true;
		}
	}

	// ---- Envoi groupé ----

	private async void OnBulkSend(object? sender, RoutedEventArgs e)
	{
		if (_busy) return;
		// Despite its name, this list holds the ids of the checked customers.
		var carrierIds = _bulk.Where(b => b.Selected).Select(b => b.CustomerId).ToList();
		string message = BulkBodyBox.Text?.Trim() ?? "";
		if (carrierIds.Count == 0) { Show(BulkResultText, "Cochez au moins un client.", Bad); return; }
		if (carrierIds.Count > BulkMax)
		{
			Show(BulkResultText, $"Trop de clients cochés : {carrierIds.Count} (maximum {BulkMax}).", Bad);
			return;
		}
		if (string.IsNullOrEmpty(message)) { Show(BulkResultText, "Écrivez un message.", Bad); return; }
		// Garde-fou de coût : confirmation toujours, avec le plafond restant affiché.
		int remaining = _status?.RemainingToday ?? 0;
		// If no status is loaded, the dialog shows 0 remaining. Declining returns before _busy is
		// set, so nothing stays locked.
		if (!await DemanderConfirmation($"Envoyer ce texto à {carrierIds.Count} client(s) ?\n\n"
			+ $"Plafond restant aujourd'hui : {remaining}.\n"
			+ $"Le texto part par la passerelle de l'opérateur de chacun ; aucun accusé de réception n'existe."))
			return;

		var template = (BulkTemplateCombo.SelectedItem as ComboBoxItem)?.Tag as SmsTemplate;
		_busy = true; BulkSendBtn.IsEnabled = false;
		Show(BulkResultText, "Envoi en cours… (quelques secondes par client)", Brushes.Gray);
		try
		{
			var r = await _api.SendSmsBulkAsync(new SmsBulkRequest(carrierIds, message, template?.Id));
			string line = $"{r.Sent} envoyé(s), {r.Failed} en échec, {r.Skipped} ignoré(s).";
			if (r.SkippedReasons.Count > 0)
				line += "\nIgnorés : " + string.Join(" ; ", r.SkippedReasons);
			if (r.Failed > 0)
				line += "\nConsultez le journal pour la raison de chaque échec (bouton Réessayer).";
			// The result is shown as bad when any send failed, or when none were sent and some
			// were skipped. For example, 0 sent, 0 failed and 3 skipped is bad, while 2 sent, 0
			// failed and 1 skipped is good.
			Show(BulkResultText, line, r.Failed > 0 || (r.Sent == 0 && r.Skipped > 0) ? Bad : Ok);
			ToastService.Show($"Envoi groupé : {r.Sent} envoyé(s), {r.Failed} échec(s).",
				r.Failed > 0 ? ToastKind.Error : ToastKind.Success);
			await RefreshAfterSendAsync();
		}
		catch (Exception ex) { Show(BulkResultText, $"Refusé : {ex.Message}", Bad); ToastService.Show(ex.Message, ToastKind.Error); }
		finally { _busy = false; BulkSendBtn.IsEnabled = true; }
	}
}
