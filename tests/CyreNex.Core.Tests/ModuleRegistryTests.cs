/*
 * Checks ModuleRegistry.GetEnabled, which returns only the registered modules among the requested
 * ids, sorted by category and then by sort order. Module is a minimal IModule whose display
 * members are filler.
 */
using CyreNex.Modules.Abstractions;
using CyreNex.Shared.Modules;
using Xunit;

namespace CyreNex.Core.Tests;

public class ModuleRegistryTests
{
    sealed record Module(ModuleId Id, string Category, int SortOrder) : IModule
    {
        public string DisplayName => Id.ToString();
        public string DisplayNameEn => Id.ToString();
        public string IconKey => "";
        public Type MainViewType => typeof(object);
    }

    [Fact]
    public void Modules_actives_connus_par_categorie_puis_ordre()
    {
        var reg = new ModuleRegistry();
        reg.Register(new Module(ModuleId.Customers, "Ventes", 0));
        reg.Register(new Module(ModuleId.Quotes, "Ventes", 2));
        reg.Register(new Module(ModuleId.Invoicing, "Ventes", 1));
        reg.Register(new Module(ModuleId.GeneralLedger, "Comptabilité", 5));
        // Registering Customers again with sort order 2 replaces the earlier entry, so Customers
        // lands after Invoicing (1), which it could not do with order 0.
        reg.Register(new Module(ModuleId.Customers, "Ventes", 2));

        // Payroll is requested but never registered, so it is left out.
        var actifs = reg.GetEnabled(new[] { ModuleId.Payroll, ModuleId.Customers, ModuleId.Quotes, ModuleId.Invoicing, ModuleId.GeneralLedger });

        // "Comptabilité" sorts before "Ventes"; within Ventes, Invoicing (1) precedes Customers
        // and Quotes (both 2).
        Assert.Equal(new[] { ModuleId.GeneralLedger, ModuleId.Invoicing, ModuleId.Customers, ModuleId.Quotes }, actifs.Select(m => m.Id));
    }
}
