/*
 * Top-level game states; LENGHT stays last, so its value is six.
 */
using UnityEngine;
using DG.Tweening;
public enum GameState
{
    MENU,
    GAMEPLAY,
    RESCUE,
    LEVELDONE,
    LEVELFAIL,
    SETTINGS,
    LENGHT
}
