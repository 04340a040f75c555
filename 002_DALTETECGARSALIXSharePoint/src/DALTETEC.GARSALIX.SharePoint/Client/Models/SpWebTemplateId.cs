/*
 * Integer identifiers for web templates, kept as named int constants in a static class rather than
 * enum members, so they compare directly with raw integer values without a cast.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  /// <summary>
  /// An enum of possible web templates.
  /// </summary>
  public static class SpWebTemplateId
  {
    /// <summary>
    /// The values are not contiguous (4 is followed by 7, 54 by 90), so code must not enumerate
    /// templates by looping over a numeric range.
    /// </summary>
    public const int GLOBAL = 0;
    public const int STS = 1;
    public const int MTS = 2;
    public const int CENTRALADMIN = 3;
    public const int WIKI = 4;
    public const int BDR = 7;
    public const int BLOG = 9;
    public const int SPS = 20;
    public const int SPSPERS = 21;
    public const int SPSMSITE = 22;
    public const int SPSTOC = 30;
    public const int SPSTOPIC = 31;
    public const int SPSNEWS = 32;
    public const int SPSHOME = 33;
    public const int SPSSITES = 34;
    public const int SPSCOMMU = 36;
    public const int SPSREPORTCENTER = 38;
    public const int CMSPUBLISHING = 39;
    public const int OSRV = 40;
    public const int SPSPORTAL = 47;
    public const int SRCHCEN = 50;
    public const int PROFILES = 51;
    public const int BLANKINTERNETCONTAINER = 52;
    public const int BLANKINTERNET = 53;
    public const int SPSMSITEHOST = 54;
    public const int SRCHCENTERLITE = 90;
    public const int PWS = 6215;
    public const int PWA = 6221;
    public const int OFILE = 14483;
  }
}
