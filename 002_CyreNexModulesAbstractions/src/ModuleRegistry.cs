/*
 * Keeps modules keyed by id and lists the enabled ones, ordered by category and then by sort
 * order.
 */
using CyreNex.Shared.Modules;
using System.Collections.Generic;
using System.Linq;

namespace CyreNex.Modules.Abstractions;

public sealed class ModuleRegistry
{
    private readonly Dictionary<ModuleId, IModule> _modules = new();

    public IReadOnlyDictionary<ModuleId, IModule> All => _modules;

    /// <summary>
    /// A second module with the same id replaces the first.
    /// </summary>
    public void Register(IModule module) => _modules[module.Id] = module;

    /// <summary>
    /// Unregistered ids are skipped silently.
    /// </summary>
    public IEnumerable<IModule> GetEnabled(IEnumerable<ModuleId> enabled) =>
        enabled.Where(_modules.ContainsKey)
               .Select(id => _modules[id])
               .OrderBy(m => m.Category)
               .ThenBy(m => m.SortOrder);
}
