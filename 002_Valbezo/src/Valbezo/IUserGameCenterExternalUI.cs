/*
 * Opens the system game center screen.
 */
namespace Valbezo
{
    internal interface IUserGameCenterExternalUI
    {
        void ShowGameCenterUI();
    }
}
