/*
 * Captures a script error's message from an HTML document: the constructor stores the document and
 * immediately copies the current window event's errorMessage attribute into Message.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Controls.Browser
{
  using mshtml;
  using DALTETEC.GARSALIX.Infrastructure;

  public class ScriptError
  {
    public ScriptError(object htmlDocument)
    {
      this.HtmlDocument = htmlDocument;
      this.SetProperties();
    }

    #region Public Properties

    public object HtmlDocument { get; set; }

    public string Message { get; set; }
    #endregion

    #region Private Methods

    private void SetProperties()
    {
      if (this.HtmlDocument != null)
      {
        // The cast throws if the object isn't an IHTMLDocument2; Message stays null when there is
        // no window or event.
        var document2 = (IHTMLDocument2) this.HtmlDocument;
        var window2 = document2.parentWindow;
        if (window2 != null)
        {
          var eventObj = (IHTMLEventObj2) window2.@event;
          if (eventObj != null)
          {
            this.Message = eventObj.getAttribute("errorMessage") as string;
          }
        }
      }
    }
    #endregion
  }
}
