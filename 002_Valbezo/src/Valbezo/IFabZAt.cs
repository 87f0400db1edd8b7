/*
 * Init, then ShowStore with custom text and a callback for when it is done.
 */
using System;

namespace Valbezo
{
    public interface IFabZAt
    {
        void Init();
        void ShowStore(string sCustomText, Action callBackWhenDone);
    }
}
