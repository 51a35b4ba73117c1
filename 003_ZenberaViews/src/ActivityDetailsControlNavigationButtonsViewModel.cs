/*
 * Record holding an activity id and flags for the find and select buttons.
 */
namespace Zenbera.Views
{
    public record ActivityDetailsControlNavigationButtonsViewModel(int ActivityId, bool ShowFindButton, bool ShowSelectButton);
}
