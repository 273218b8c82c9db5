/*
 * Abstracts page navigation by relative URI, going back and checking whether back is possible.
 */
using System;

namespace Ixmezo.ViewModels
{
    public interface INavigationService
    {
        void NavigateTo(Uri relativeUri);

        void GoBack();

        bool CanGoBack();
    }
}
