namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum that represents the search status of a search operation
  /// </summary>
  public enum SPSearchStatus
  {
    /// <summary>
    /// None is 0, the default of an unset field, so it stays distinct from Success.
    /// </summary>
    None,
    Success,
    Error,
    ErrorServerTransient,
    ErrorServer,
    ErrorNoResponse,
    ErrorBadResults,
    ErrorNoResultsFound,
    ErrorOutOfOrder,
    ErrorNoConnection,
    ErrorNoAuthentication,
    ErrorNoAuthorization
  }
}
