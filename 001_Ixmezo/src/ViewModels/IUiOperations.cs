/*
 * Extends navigation with the page-level UI actions a view model needs: showing and hiding popups,
 * message boxes, closing the app and clearing the back stack.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Ixmezo.ViewModels
{
    public interface IUiOperations : INavigationService
    {
        void ShowPopup(Popup popup);

        bool HidePopup();

        MessageBoxResult ShowMessage(string message);

        MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton buttons = MessageBoxButton.OK);

        void CloseApp();

        void ClearBackStack();
    }
}
