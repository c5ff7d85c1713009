/*
 * Internal contract for objects that return a copy of themselves typed as Object, so callers must
 * cast it.
 */
using System;

namespace MessageEditor_WPF.Saving
{
    interface IPvDuplicable
    {
        Object SelfCopy();
    }
}
