/*
 * Declares a single parameterless method, UpdatedExternally, which implementers supply and callers
 * invoke.
 */
using UnityEngine;

namespace Valtanix.Data
{
    public interface IExternalUpdateNotifier
    {
        void UpdatedExternally();
    }
}
