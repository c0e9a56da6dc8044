using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CyreNex.Mobile.Services;

/// <summary>
/// HttpClient factory com opções de certificate pinning —
/// fecha MITM em LAN compartilhada (wifi corporativa, captive portal).
/// </summary>
/// <remarks>
/// PinningActive permanece false até admin colar SPKI SHA-256 da cert do backend
/// (obtido via `openssl s_client ... | openssl dgst -sha256`). A função de hash
/// usa o public key bytes nativo via BouncyCastle-free flow:
///   1. Extrai pubkey ASN.1 SubjectPublicKeyInfo (exportcert subject public key info)
///   2. SHA-256 desses bytes → compara com lista pinned.
/// </remarks>
public static class SecureHttpFactory
{
    private static string[] _pinnedSpkiHashes = Array.Empty<string>();
    private static bool _enforcePinning = false;

    public static bool PinningActive => _enforcePinning && _pinnedSpkiHashes.Length > 0;

    /// <summary>Configura SPKI SHA-256 hex pins (hex sem separadores).</summary>
    public static void SetPinnedSpkiSha256(params string[] hashesHex)
    {
        // A null or empty array turns enforcement off rather than rejecting every certificate.
        _pinnedSpkiHashes = hashesHex ?? Array.Empty<string>();
        _enforcePinning = _pinnedSpkiHashes.Length > 0;
    }

    /// <summary>Desativa pinning (volta a validação padrão da SO).</summary>
    public static void DisablePinning()
    {
        _pinnedSpkiHashes = Array.Empty<string>();
        _enforcePinning = false;
    }

    /// <summary>
    /// Cria HttpClient com (ou sem) pinning habilitado, conforme estado atual.
    /// Se PinningActive=false aponta para comportamento default do sistema.
    /// </summary>
    public static HttpClient Create(TimeSpan? timeout = null)
    {
        var handler = new HttpClientHandler();

        if (_enforcePinning && _pinnedSpkiHashes.Length > 0)
        {
            // The callback reads the static pin array at handshake time, so a later
            // SetPinnedSpkiSha256 or DisablePinning changes clients already created.
            handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, errors) =>
            {
                if (cert is null) return false;

                // Primeiro: server-side validation (cadeia X509 + expiração + hostnames).
                if (errors != SslPolicyErrors.None) return false;
                if (!PinningActive) return true;

                // Only reached once the platform's own chain, expiry and host-name checks have all
                // passed, so a pin narrows trust and never widens it.
                var spkiHash = ComputeSpkiSha256(cert);
                return _pinnedSpkiHashes.Any(p => string.Equals(p, spkiHash, StringComparison.OrdinalIgnoreCase));
            };
        }

        // Each call makes a new handler; pinning state is captured per client, and the default
        // timeout is 60 seconds.
        var client = new HttpClient(handler)
        {
            Timeout = timeout ?? TimeSpan.FromSeconds(60)
        };
        return client;
    }

    private static string ComputeSpkiSha256(X509Certificate2 cert)
    {
        try
        {
            byte[] spki;
            using (var rsa = cert.GetRSAPublicKey())
            {
                if (rsa != null) spki = rsa.ExportSubjectPublicKeyInfo();
                else
                {
                    using var ecdsa = cert.GetECDsaPublicKey();
                    // Neither RSA nor ECDSA: this falls back to the raw key bytes, not a
                    // SubjectPublicKeyInfo, so its hash differs from the usual SPKI pin.
                    spki = ecdsa?.ExportSubjectPublicKeyInfo() ?? cert.GetPublicKey();
                }
            }
            // Output is 64 uppercase hex characters with no separators; pins are matched ignoring
            // case, so lowercase pins also match.
            return Convert.ToHexString(SHA256.HashData(spki));
        }
        catch
        {
            // Any export or hash failure yields an empty hash; it is never returned by a
            // successful SHA-256 hex conversion.
            return "";
        }
    }
}
