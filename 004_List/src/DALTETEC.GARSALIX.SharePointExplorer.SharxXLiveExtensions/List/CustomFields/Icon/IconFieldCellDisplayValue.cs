/*
 * Cell value that IconField.GetDisplayValue creates, holding the downloaded icon resource and the
 * text after the ";#" separator as tooltip. Both setters store a value only when it differs from
 * the current one and then raise PropertyChanged with the property's name. A bound view refreshes
 * once for each real change. Object initializer assignments also go through these setters, so they
 * raise events too, but no handler is attached at that point.
 */
using System.ComponentModel;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Icon
{
    public class IconFieldCellDisplayValue : INotifyPropertyChanged
    {
        #region fields
        #region cell image resource
        private ISPResource cellImageResource=null;
        #endregion

        #region cell tooltip text
        /// <summary>
        /// Starts as null; IconField assigns an empty string when the raw value has a single part.
        /// </summary>
        private string cellTooltipText;
        #endregion
        #endregion

        #region implementation of interface INotifyPropertyChanged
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
                // Unchanged values raise no event, so repeated assignment does not redraw the
                // cell.
                if (cellImageResource != value)
                {
                    cellImageResource = value;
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
                // Strings compare by content, so setting an equal text raises nothing.
                if (cellTooltipText != value)
                {
                    cellTooltipText = value;
                    NotifyPropertyChanged("CellTooltipText");
                }
            }
        }
        #endregion
        #endregion

        #region methods
        public void NotifyPropertyChanged(string propertyName)
        {
            // A null event means no handler is attached, and calling it would throw.
            if (PropertyChanged!=null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
