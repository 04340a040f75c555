/*
 * Backs a control for picking one navigation group from a list. Three dependency properties hold
 * whether the selector is expanded, the available groups and the selected group.
 * SelectGroupCommand writes its parameter into SelectedGroup.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.Shell;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Controls
{
    /// <summary>
    /// Interaction logic for GroupSelector.xaml
    /// </summary>
    public partial class GroupSelector : UserControl
    {
        /// <summary>
        /// Defaults to false. SelectedGroup and GroupsSource default to null, so their getters
        /// return null until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(GroupSelector), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SelectedGroupProperty =
            DependencyProperty.Register("SelectedGroup", typeof(NavigationItemGroupViewModel), typeof(GroupSelector), new UIPropertyMetadata(null));

        public static readonly DependencyProperty GroupsSourceProperty =
            DependencyProperty.Register("GroupsSource", typeof(ItemsSource<NavigationItemGroupViewModel>), typeof(GroupSelector), new UIPropertyMetadata(null));

        public GroupSelector()
        {
            // Created before InitializeComponent so the command already exists when the XAML
            // bindings are resolved. The property raises no change notice, so setting it later
            // would not reach bindings made earlier.
            this.SelectGroupCommand = new Command(SelectGroupCommandExecute, SelectGroupCommandCanExecute);

            InitializeComponent();
        }
        public Boolean IsExpanded
        {
            get { return (Boolean)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public ItemsSource<NavigationItemGroupViewModel> GroupsSource
        {
            get { return GetValue(GroupsSourceProperty) as ItemsSource<NavigationItemGroupViewModel>; }
            set { SetValue(GroupsSourceProperty, value); }
        }

        public NavigationItemGroupViewModel SelectedGroup
        {
            get { return GetValue(SelectedGroupProperty) as NavigationItemGroupViewModel; }
            set { SetValue(SelectedGroupProperty, value); }
        }

        public Command SelectGroupCommand { get; private set; }

        private bool SelectGroupCommandCanExecute(object param)
        {
            return true;
        }

        private void SelectGroupCommandExecute(object param)
        {
            // The as cast means a null or non-group parameter clears the selection instead of
            // throwing.
            this.SelectedGroup = param as NavigationItemGroupViewModel;
        }
    }
}
