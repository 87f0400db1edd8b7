/*
 * Sign in with a result callback, sign out, and read the player name.
 */
using System;

namespace Valbezo
{
    internal interface IUserSignIn
    {
        void SignIn(Action<EUserGameCenterResult> completionCallback);
        void SignOut();
        string GetPlayerName();
    }
}
