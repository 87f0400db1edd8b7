/*
 * Game center entry point: initialization reported by callback, and a signed-in check.
 */
using System;

namespace Valbezo
{
    internal interface IUserGameCenter
    {
        void Initialize(Action<EUserGameCenterResult> completionCallback);
        bool IsSignedIn();
    }
}
