/*
 * Typed read-write value with two events, one passing a single T and the other two.
 */
using UnityEngine;

namespace Valtanix.Data
{
    public interface ISmartProperty<T>
    {
        T       Value { get; set; }
        event   System.Action<T>    ValueChanged;
        event   System.Action<T, T> ValueChangedFrom;
    }
}
