/*
 * Keys for remotely supplied settings; each trailing comment gives the member's integer value.
 */
using UnityEngine;

namespace Bindings
{
        public enum RemoteKeyName
        {
            GAME_ADS_INTERVAL_MENU, //0
            GAME_ADS_INTERVAL_ENDGAME, //1
            GAME_BUTTON_BACK_GAMEPLAY,  //2
            GAME_DEBUG_MODE //3
        };
}
