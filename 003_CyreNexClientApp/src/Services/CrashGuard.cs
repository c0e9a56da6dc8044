using System;
using System.Diagnostics;

namespace CyreNex.Client.App.Services;

/// <summary>Consigne une erreur rattrapée qui ne doit pas arrêter l'application.</summary>
public static class CrashGuard
{
    public static void Log(string contexte, Exception ex) => Trace.TraceError($"{contexte} : {ex}");
}
