/*
 * Declares one operation that shows a contact support form, returning nothing.
 */
namespace DALTETEC.GARSALIX.Outlook.Support
{
  public interface ISupportService
  {
    void ShowContactSupportForm();
  }
}
