/*
 * Holds the state bound by a form dialog: the DialogPageInfo describing the page to show and the
 * dialog title. Both raise change notification only when the value changes. The constructor
 * creates the load and unload commands; both can always execute and their handlers have no effect.
 * CloseCommand has a public setter, so whoever creates the dialog supplies the action that closes
 * it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.ComponentModel.Composition;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.Infrastructure;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.ViewModels
{
    public class FormDialogViewModel : ViewModel
    {
        private DialogPageInfo formInfo;
        private String title;

        #region Construction

        public FormDialogViewModel()
        {
            LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The values are compared with !=, so assigning the same instance again raises no
        /// notification.
        /// </summary>
        public DialogPageInfo FormInfo {
            get
            {
                return this.formInfo;
            }
            set
            {
                if (this.formInfo != value) {
                    this.formInfo = value;
                    this.NotifyPropertyChanged("FormInfo");
                }
            }
        }

        public String Title
        {
            get { return this.title; }
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    this.NotifyPropertyChanged("Title");
                }
            }
        }

        #endregion

        #region Commands

        #region Load Command

        private Boolean LoadCommandCanExecute(Object param)
        {
            return true;
        }

        private void LoadCommandExecute(Object param)
        {
        }

        #endregion

        #region Close Command

        public ICommand CloseCommand { get; set; }

        #endregion

        #region Unload Command

        private Boolean UnloadCommandCanExecute(Object param)
        {
            return true;
        }

        private void UnloadCommandExecute(Object param)
        {
        }

        #endregion

        #endregion
    }
}
