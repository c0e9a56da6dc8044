using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace CyreNex.Mobile.Services;

/// <summary>
/// Polling iOS-like des notifications (factures en retard, rappels...). Tick
/// toutes les N min ; quand un événement nouveau apparaît, on lève
/// l'événement OnNewNotification.
///
/// Pas de SignalR/websocket pour rester simple sur mobile + Android/iOS.
/// </summary>
public static class NotificationPoller
{
    private static DispatcherTimer? _timer;
    private static DateTime _lastCheck = DateTime.MinValue;
    private static readonly List<AppNotification> _unread = new();
    private static readonly HashSet<string> _alreadyReported = new();

    public sealed record AppNotification(
        string Id,
        string Icon,            // emoji ou glyph
        string Title,
        string Subtitle,
        DateTime AtUtc,
        string DeepLink);       // ex: "invoice:42" ou "patient:123"

    public static event Action<AppNotification>? OnNewNotification;
    public static event Action<int>? OnUnreadCountChanged;

    public static int UnreadCount => _unread.Count;
    public static IReadOnlyList<AppNotification> Unread => _unread.AsReadOnly();

    /// <summary>Démarre le polling. Intervalle par défaut 5 min.</summary>
    public static void Start(int intervalMinutes = 5)
    {
        Stop();
        // Values under one minute fall back to the default, so 0 becomes 5 minutes.
        if (intervalMinutes < 1) intervalMinutes = 5;
        _timer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(intervalMinutes) };
        // Ticks do not wait for the previous poll, so a slow request can overlap the next one; the
        // dedup keys keep an invoice from being added twice.
        _timer.Tick += async (_, _) => await PollAsync();
        _timer.Start();
        // 1ère passe immédiate
        _ = PollAsync();
    }

    public static void Stop()
    {
        try { _timer?.Stop(); } catch { }
        _timer = null;
    }

    /// <summary>Vide la cloche après consultation utilisateur.</summary>
    public static void MarkAllRead()
    {
        _unread.Clear();
        OnUnreadCountChanged?.Invoke(0);
    }

    public static void MarkRead(string id)
    {
        _unread.RemoveAll(n => n.Id == id);
        OnUnreadCountChanged?.Invoke(_unread.Count);
    }

    public static async Task PollAsync(CancellationToken ct = default)
    {
        if (!MobileApiClient.IsAuthenticated) return;

        try
        {
            // 1) Factures en attente : fetch et filtre par statut + solde
            var invs = await MobileExtClient.ListInvoicesAsync();
            foreach (var inv in invs)
            {
                // Only these four status strings produce a notification; both spellings of the
                // sent status are accepted.
                if (inv.Status != "En retard" && inv.Status != "Envoyee" && inv.Status != "Envoyée" && inv.Status != "Partielle") continue;
                if (inv.Balance <= 0) continue;
                var due = inv.IssueDate.ToString("yyyy-MM-dd");
                // The key includes the issue date, so the same invoice is reported again only if
                // its issue date changes, not each time it is polled.
                var key = $"overdue-{inv.Id}-{due}";
                // The dedup set is never cleared, even by MarkAllRead, so an invoice marked read
                // does not reappear while the process runs.
                if (_alreadyReported.Contains(key)) continue;
                _alreadyReported.Add(key);

                var n = new AppNotification(
                    Id: key,
                    Icon: "⏰",
                    Title: "Facture " + inv.Number + " en attente de paiement",
                    Subtitle: $"{inv.CustomerName} — {inv.Balance:C2}",
                    AtUtc: DateTime.UtcNow,
                    DeepLink: $"invoice:{inv.Id}");
                _unread.Add(n);
                OnNewNotification?.Invoke(n);
            }

            // Raised once after the loop, even when nothing was added, so listeners get the count
            // on every successful poll.
            OnUnreadCountChanged?.Invoke(_unread.Count);
            // Only updated on success; after an exception LastCheck keeps the previous value, or
            // DateTime.MinValue if no poll has succeeded yet.
            _lastCheck = DateTime.UtcNow;
        }
        catch
        {
            // Pas de catastrophe si offline : on retentera au prochain tick.
        }
    }

    public static DateTime LastCheck => _lastCheck;
}
