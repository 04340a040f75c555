using System;
using System.ComponentModel;

namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// The activation context of an application module: its service registration and its views.
    /// </summary>
    public interface IAppContext : INotifyPropertyChanged
    {
        IAppContextBootstrapper Bootstrapper { get; }

        IAppContextProvider Provider { get; }

        string Id { get; }

        string ServiceName { get; }

        string ServiceId { get; }

        Action StartAction { get; }

        Action<Exception> ErrorAction { get; }

        object Shell { get; }

        object Splash { get; }

        object Error { get; }
    }
}
