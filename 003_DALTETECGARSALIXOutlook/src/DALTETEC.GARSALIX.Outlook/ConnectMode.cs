/*
 * Declares three enums: how an add-in is connected, how it is disconnected, and which lifecycle
 * stage it is in.
 */
namespace DALTETEC.GARSALIX.Outlook {

    public enum AddinConnectMode {

        AfterStartup = 0,

        CommandLine = 1,

        External = 2,

        Solution = 3,

        Startup = 4,

        UISetup = 5,
    }

    public enum AddinDisconnectMode {

        HostShutdown = 0,

        SolutionClosed = 1,

        UISetupComplete = 2,

        UserClosed = 3,
    }

    public enum AddinState
    {
        /// <summary>
        /// Zero is the default, so an unset AddinState reads as Uninitialized.
        /// </summary>
        Uninitialized = 0,
        Initialized = 1,
        Loading = 2,
        Loaded = 3,
        Unloading = 4,
        Unloaded = 5,
        Crashed = 6,
    }
}
