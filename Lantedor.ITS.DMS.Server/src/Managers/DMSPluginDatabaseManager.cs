using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.Sdk.Plugin;

namespace Lantedor.ITS.DMS.Server.Managers
{
    /// <summary>
    /// The plug-in's database as the platform hands it on: the platform creates it from the
    /// persistence schema, and DbConnectionFactory opens its connections with the connection string
    /// kept here. Once it is ready, fonts, signs and phrases are loaded from it (each manager retries
    /// until the database answers).
    /// </summary>
    public class DMSPluginDatabaseManager : DatabaseManager
    {
        public override string GetSpecificCreationScript(string databaseName)
        {
            return Persistence.Properties.Resources.CreateDb;
        }

        protected override void OnDatabaseReady()
        {
            IoC.GetInstance<IFontManager>().InitializeFromDb();
            IoC.GetInstance<IEntityManager>().InitializeFromDb();
            IoC.GetInstance<IPhraseManager>().InitiaizedFromDb();
        }
    }
}
