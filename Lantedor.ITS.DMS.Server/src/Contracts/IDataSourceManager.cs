/*
 * Disposable contract that takes each new PluginConfiguration through UpdateConfiguration.
 */
using System;

using Lantedor.ITS.DMS.Common;

namespace Lantedor.ITS.DMS.Server.Contracts
{
    public interface IDataSourceManager : IDisposable
    {
        void UpdateConfiguration(PluginConfiguration pluginConfig);
    }
}
