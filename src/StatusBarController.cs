using System.Runtime.InteropServices;
using UnityEngine;

public class StatusBarController {
    public static void SetStatusBar(bool status){
    #if UNITY_IOS && !UNITY_EDITOR
        UnityStatusBar_setStatusBarHidden(status);
    #endif
    }

    #if UNITY_IOS
    [DllImport("__Internal")]
    private static extern void UnityStatusBar_setStatusBarHidden(bool hidden);
    #endif
}
