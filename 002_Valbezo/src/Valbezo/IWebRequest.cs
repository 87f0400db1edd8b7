/*
 * A web request run by Execute, which takes a callback that receives the request on error.
 */
using System;

namespace Valbezo
{
    public interface IWebRequest
    {
        void Execute(Action<IWebRequest> errorCallback);
    }
}
