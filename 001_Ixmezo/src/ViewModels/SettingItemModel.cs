/*
 * Pairs a display label with a target Uri for a settings list entry; its command asks the parent
 * view model to navigate to that Uri.
 */
namespace Ixmezo.ViewModels
{
    using System;
    using System.Windows.Input;
    using CommandBinding;

    public class SettingItemModel
    {
        private ICommand settingCommand;

        public SettingItemModel(string displayName, Uri navigateTo, ViewModelBase parent)
        {
            this.DisplayName = displayName;
            this.NavigateTo = navigateTo;
            this.Parent = parent;
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public Uri NavigateTo
        {
            get;
            private set;
        }

        public ICommand SettingCommand
        {
            get
            {
                if (this.settingCommand == null)
                {
                    // Built once; the command ignores its parameter and reads NavigateTo when it
                    // runs.
                    this.settingCommand = new DelegateCommand((param) => this.Parent.NowNavigateTo(this.NavigateTo));
                }

                return this.settingCommand;
            }
        }

        private ViewModelBase Parent
        {
            get;
            set;
        }
    }
}
