/*
 * Legal terms step, initialized with a completion callback.
 */
using System;

namespace Valbezo
{
    internal interface LegalTermsVisitor
    {
        void Initialize(Action completionAction);
    }
}
