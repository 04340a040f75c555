namespace DALTETEC.GARSALIX.Outlook.Settings
{
    public interface IAppInfo
    {
        string Name { get; }

        /// <summary>
        /// This is a string, unlike the System.Version in ISafeApplication.OutlookVersion.
        /// </summary>
        string Version { get; }

        string Copyright { get; }
    }
}
