/*
 * Collects sign-up details on a form, and a RegisterViewModel is created on the first arrival.
 * When the user leaves the app, the email, zip code, birth year, gender and the two check boxes
 * are copied into the page State; the password is not among them. On the next arrival, stored
 * values are restored through type-specific overloads, and the State is emptied so they are
 * applied once. The Enter key moves focus down the form, gender choices are turned into the view
 * model's male and female flags, and the back key cancels the view model before normal back
 * handling.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Ixmezo.Helpers;
using Ixmezo.Resources;
using Ixmezo.ViewModels;
using RalroZa.Helpers;
using Ixmezo.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Ixmezo.Views
{
    public partial class Register : IxmezoApplicationPage
    {
        public Register()
            : base(true)
        {
            this.InitializeComponent();
            // The first entry is a hint; GenderSelectionChanged maps it, like any text that is
            // neither male nor female, to both flags false.
            this.GenderPicker.ItemsSource = new string[] 
            { 
                AppResources.Register_GenderHint, 
                AppResources.Register_GenderMale, 
                AppResources.Register_GenderFemale 
            };
        }

        public static Uri Path
        {
            get { return new Uri("/Views/Register.xaml", UriKind.Relative); }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            try
            {
                // Only save state when leaving the app
                if (e.Uri.AbsoluteUri == "app://external/")
                {
                    // Cleared before adding, because State.Add throws on a key that is already
                    // present, for example after a second trip out of the app.
                    this.State.Clear();

                    this.State.Add("email", this.EnteredEmail.Text);
                    this.State.Add("zipCode", this.EnteredZipCode.Text);
                    this.State.Add("birthYear", this.EnteredBirthYear.Text);
                    this.State.Add("gender", this.GenderPicker.SelectedItem);
                    
                    // The nullable IsChecked is stored as a plain bool, false when unset, so the
                    // restore step can parse it.
                    this.State.Add("emailOptIn", this.EnteredEmailOptIn.IsChecked ?? false);
                    this.State.Add("agree", this.EnteredAgree.IsChecked ?? false);
                }
            }
            catch
            {
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (this.ViewModel == null)
            {
                // Created once per page instance; a page that comes back with its State keeps the
                // view model it already has.
                this.ViewModel = new RegisterViewModel(this, SessionManager.Instance, App.Model);
            }

            // If the page state isn't empty,
            if (this.State.Any())
            {
                TryAndRestoreState("email", this.EnteredEmail);
                TryAndRestoreState("zipCode", this.EnteredZipCode);
                TryAndRestoreState("birthYear", this.EnteredBirthYear);
                TryAndRestoreState("gender", this.GenderPicker);
                TryAndRestoreState("emailOptIn", this.EnteredEmailOptIn);
                TryAndRestoreState("agree", this.EnteredAgree);

                // Emptied after restoring so the values are applied only once.
                this.State.Clear();
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            RegisterViewModel vm = this.ViewModel as RegisterViewModel;

            // Relies on OnNavigatedTo having set the view model; the cancel runs before the base
            // back handling.
            vm.Cancel();
            base.OnBackKeyPress(e);
        }

        private void TryAndRestoreState(string key, ListPicker listPicker)
        {
            if (State.ContainsKey(key))
            {
                // The stored item is restored as a string, which matches an ItemsSource entry by
                // string equality.
                listPicker.SelectedItem = State[key].ToString();
            }
        }

        private void TryAndRestoreState(string key, ToggleButton toggleButton)
        {
            if (State.ContainsKey(key))
            {
                // State holds a bool, whose ToString gives True or False for bool.Parse.
                toggleButton.IsChecked = bool.Parse(State[key].ToString());
            }
        }

        private void TryAndRestoreState(string key, PhoneTextBox phoneTextBox)
        {
            if (State.ContainsKey(key))
            {
                // Fills only an empty box, so text that is already present is kept.
                if (String.IsNullOrWhiteSpace(phoneTextBox.Text))
                {
                    phoneTextBox.Text = State[key].ToString();
                }
            }
        }

        private void TryAndAdvanceFocus(object sender, KeyEventArgs e)
        {
            // Enter moves from email to password, zip code, birth year and then the gender picker;
            // other keys and other senders do nothing.
            if (e.Key == Key.Enter)
            {
                if (sender == this.EnteredEmail)
                {
                    this.EnteredPassword.Focus();
                }
                else if (sender == this.EnteredPassword)
                {
                    this.EnteredZipCode.Focus();
                }
                else if (sender == this.EnteredZipCode)
                {
                    this.EnteredBirthYear.Focus();
                }
                else if (sender == this.EnteredBirthYear)
                {
                    this.GenderPicker.Focus();
                }
            }
        }

        private void GenderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item counts, and a change that adds nothing leaves both flags
            // as they were.
            if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
            {
                string genderText = e.AddedItems[0].ToString();

                RegisterViewModel vm = this.ViewModel as RegisterViewModel;
                if (vm != null)
                {
                    if (genderText == AppResources.Register_GenderMale)
                    {
                        vm.IsMale = true;
                        vm.IsFemale = false;
                    }
                    else if (genderText == AppResources.Register_GenderFemale)
                    {
                        vm.IsMale = false;
                        vm.IsFemale = true;
                    }
                    else
                    {
                        vm.IsMale = false;
                        vm.IsFemale = false;
                    }
                }
            }
        }
    }
}
