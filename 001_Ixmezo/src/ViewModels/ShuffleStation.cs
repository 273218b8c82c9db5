/*
 * Wraps a Station with a check state for the shuffle list and keeps a reference to the category
 * that owns it.
 */
namespace Ixmezo.ViewModels
{
    using RalroZa.Models;

    public class ShuffleStation
        : CanNotifyPropertyChanged
    {
        private ShuffleCategory category;

        private Station model;

        private bool isChecked;

        public ShuffleStation(Station model, ShuffleCategory category)
        {
            this.model = model;
            this.category = category;
        }

        public Station Model
        {
            get
            {
                return this.model;
            }
        }

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                this.isChecked = value;
                // The owning category is notified before this property, so its ShuffleChecked
                // reflects the new value; the category passed to the constructor must not be null.
                this.category.Update();
                this.OnPropertyChanged("IsChecked");
            }
        }

        public string Name
        {
            get
            {
                return this.Model.Name;
            }
        }
    }
}
