/*
 * A subsystem initialized with a completion callback, which reports whether it is enabled.
 */
using System;

namespace Valbezo
{
    public interface ISystem
    {
        void Initialize(Action callback);

        bool IsEnable { get; }
    }
}
