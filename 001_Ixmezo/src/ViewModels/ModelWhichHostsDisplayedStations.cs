/*
 * Base view model for screens that show stations; it adds only a virtual no-op RemoveStation that
 * subclasses can override.
 */
using RalroZa;

namespace Ixmezo.ViewModels {
    public class ModelWhichHostsDisplayedStations: ViewModelBase {
        public ModelWhichHostsDisplayedStations(IUiOperations uiOperations, RalroZa.Helpers.ISessionManager session, IIxmezoModel model)
            : base(uiOperations, session, model) {
        }

        internal virtual void RemoveStation(DisplayedStation displayedStation) {}
    }
}
