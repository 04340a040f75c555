/*
 * Describes a landing page by a view object and a read-only seen flag.
 */
namespace DALTETEC.GARSALIX.Outlook.TaskPane
{
  public interface ITaskPaneLandingPage
  {
    object View { get; }
    bool Seen { get; }
  }
}
