/*
 * Entry point of the API. It exposes the normal and factory function objects and the application
 * flags, and it hands out the connection list and both settings objects through methods.
 * LoadAllSettings returns a bool and SaveAllSettings returns a string; both report progress and
 * accept cancellation.
 */
using System.ComponentModel;
using System.Threading;

namespace Core.ApiInterfaces
{
    public interface ICombiBApi
    {
        ICombiB30FactoryFunctions CombiB30FactoryFunctions { get; }
        ICombiB30Functions CombiB30Functions { get; }

        IApplicationSettings ApplicationSettings { get; }

        IConnections GetConnections();

        ICombiB30Settings GetCombiB30Settings();

        ICombiB30FactorySettings GetCombiB30FactorySettings();

        /// <summary>
        /// Exports the settings
        /// </summary>
        void ExportSettings(string savePath);

        /// <summary>
        /// Imports the settings
        /// </summary>
        void ImportSettings(string loadPath);

        /// <summary>
        /// Loads all settings
        /// </summary>
        bool LoadAllSettings(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken);

        /// <summary>
        /// Saves all settings
        /// </summary>
        string SaveAllSettings(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken);

        /// <summary>
        /// ICombiB30Functions declares a method with the same parameters.
        /// </summary>
        void LoadAuditEntries(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken);
    }
}
