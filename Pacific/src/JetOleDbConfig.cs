// Build glue: Delfin.mdb is reached through DbProviderFactories.GetFactory("System.Data.OleDb"), an invariant the
// framework registers itself, so a program's config cannot replace it (stubs/JetOleDb stands in for it here).
// When Pacific is loaded, the config's choice of provider is applied.
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Dortavex
{
    internal static class JetOleDbConfig
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Apply()
        {
            JetOleDb.JetOleDbFactory.ApplyConfig();
        }
    }
}
