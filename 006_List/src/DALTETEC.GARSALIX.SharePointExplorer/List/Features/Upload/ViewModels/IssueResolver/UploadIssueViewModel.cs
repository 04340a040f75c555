/*
 * Wraps one upload issue for binding: Title and Action read through to the issue, and setting
 * Action writes back to it and raises a change notice. A null issue is tolerated, giving an empty
 * title, the None action and a setter that does nothing.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.IssueResolver
{
    public class UploadIssueViewModel : ViewModel
    {
        /// <summary>
        /// The issue is kept as given; null is allowed and handled by every property.
        /// </summary>
        public UploadIssueViewModel(IUploadIssue uploadIssue)
        {
            this.UploadIssue = uploadIssue;
        }

        #region Public properties
        public IUploadIssue UploadIssue { get; private set; }

        public String Title
        {
            get
            {
                if (this.UploadIssue != null)
                    return this.UploadIssue.Title;

                return String.Empty;
            }
        }

        public UploadIssueAction Action
        {
            get
            {
                if (this.UploadIssue != null)
                    return this.UploadIssue.Action;

                return UploadIssueAction.None;
            }
            set
            {
                if (this.UploadIssue != null)
                {
                    // Only a real change is written and announced, so setting the same action
                    // again raises no notice.
                    if (this.UploadIssue.Action != value)
                    {
                        this.UploadIssue.Action = value;
                        this.NotifyPropertyChanged("Action");
                    }
                }
            }
        }
        #endregion
    }
}
