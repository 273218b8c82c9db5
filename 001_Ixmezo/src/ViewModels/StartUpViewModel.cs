/*
 * View model for the start-up page that adds nothing of its own, passing its UI, session and model
 * services to ViewModelBase.
 */
using Microsoft.Phone.Controls;
using RalroZa;
using RalroZa.Helpers;

namespace Ixmezo.ViewModels
{
    public class StartUpViewModel : ViewModelBase
    {
        #region Constructor

        public StartUpViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model)
            : base(uiOperations, session, model)
        {
        }
        #endregion
    }
}
