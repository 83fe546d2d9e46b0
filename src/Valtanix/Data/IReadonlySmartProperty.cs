/*
 * Exposes a typed value for reading only, plus an event passing a T.
 */
using UnityEngine;

namespace Valtanix.Data
{
    public interface IReadonlySmartProperty<T>
    {
        T       Value { get; }
        event   System.Action<T>    ValueChanged;
    }
}
