/*
 * Holds the values one cell shows in a list view: an image resource, tooltip text, a thumbnail URL
 * and resource, and a viewer URL. Each property setter stores a new value only when it differs
 * from the current one and then raises PropertyChanged with that property's name. A binding
 * therefore refreshes only on a real change, and assigning the same value twice raises a single
 * notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Brava
{
    public class BravaFieldCellDisplayValue : INotifyPropertyChanged
    {
        #region fields

    #region cell image resource
    /// <summary>
    /// Backing field for CellImageResource; stays null until a value is assigned.
    /// </summary>
    private ISPResource cellImageResource = null;
    #endregion

        #region cell tooltip text
    /// <summary>
    /// Backing field for CellTooltipText. Strings here compare by content, so assigning an equal
    /// but separate string raises no event.
    /// </summary>
    private string cellTooltipText = null;
    #endregion

        #region thumbnail image url
    /// <summary>
    /// Backing field for ThumbnailImageUrl, held as text and not parsed here.
    /// </summary>
    private string thumbnailImageUrl = null;
    #endregion

        #region thumbnail image resource
    /// <summary>
    /// Backing field for ThumbnailImageResource, kept apart from the URL so each can change alone.
    /// </summary>
    private ISPResource thumbnailImageResource = null;
    #endregion

        #region viewer url
    /// <summary>
    /// Backing field for ViewerUrl.
    /// </summary>
    private string viewerUrl = null;
    #endregion

        #endregion

        #region implementation of interface INotifyPropertyChanged
    /// <summary>
    /// Stays null while no handler is attached, which is why NotifyPropertyChanged checks it first.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

        #region properties

    #region cell image resource
    

    /// <summary>
    /// Gets or sets the cell image resource.
    /// </summary>
    /// <value>The cell image resource.</value>
    public ISPResource CellImageResource
        {
            get { return cellImageResource; }
            set 
            {
                // Skipping equal values keeps bound views from redrawing for nothing.
                if (cellImageResource!=value)
                {
                    cellImageResource = value;
                    // The name passed must match the property name exactly, or bindings to it are
                    // not refreshed.
                    NotifyPropertyChanged("CellImageResource");
                }
            }
        }
    #endregion


    #region cell tooltip text
    

    /// <summary>
    /// Gets or sets the cell tooltip text.
    /// </summary>
    /// <value>The cell tooltip text.</value>
    public string CellTooltipText
        {
            get { return cellTooltipText; }
            set 
            {
                if (cellTooltipText!=value)
                {
                    cellTooltipText = value;
                    NotifyPropertyChanged("CellTooltipText");
                }
            }
        }
    #endregion


    #region thumbnail image url
    

    /// <summary>
    /// Gets or sets the thumbnail image URL.
    /// </summary>
    /// <value>The thumbnail image URL.</value>
    public string ThumbnailImageUrl
        {
            get { return thumbnailImageUrl; }
            set 
            {
                if (thumbnailImageUrl!=value)
                {
                    thumbnailImageUrl = value;
                    NotifyPropertyChanged("ThumbnailImageUrl");
                }
            }
        }
    #endregion


    #region thumbnail image resource
    

    /// <summary>
    /// Gets or sets the thumbnail image resource.
    /// </summary>
    /// <value>The thumbnail image resource.</value>
    public ISPResource ThumbnailImageResource
        {
            get { return thumbnailImageResource; }
            set 
            {
                if (thumbnailImageResource!=value)
                {
                    thumbnailImageResource = value;
                    NotifyPropertyChanged("ThumbnailImageResource");
                }
            }
        }
    #endregion


    #region viewer url
    

    /// <summary>
    /// Gets or sets the viewer URL.
    /// </summary>
    /// <value>The viewer URL.</value>
    public string ViewerUrl
        {
            get { return viewerUrl; }
            set 
            {
                if (viewerUrl != value)
                {
                    viewerUrl = value;
                    NotifyPropertyChanged("ViewerUrl");
                }
            }
        }
    #endregion

        #endregion


        #region methods
        /// <summary>
        /// Raises PropertyChanged for the given name; the setters call it after they store their
        /// field.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            // Invoking the event with no subscribers would throw a NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
