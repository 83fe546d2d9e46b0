/*
 * Untyped form of the property: a readable and writable object Value, and an event that passes the
 * property itself.
 */
using UnityEngine;

namespace Valtanix.Data
{
    public interface ISmartProperty
    {
        object  Value                               { get; set; }
        event   System.Action<ISmartProperty>    ValueChanged;
    }
}
