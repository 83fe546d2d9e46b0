/*
 * The two device platforms; iOS comes first, so it is the default value.
 */
using Bindings;
using UnityEngine;

namespace Utils
{
    public enum DevicePlatform
    {
        iOS,
        Android,
    };
}
