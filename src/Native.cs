/*
 * Gathers native platform calls behind one static class: secure string storage, store purchases,
 * alerts, sharing, review prompts, haptics and file access under the app's persistent data folder.
 * Most methods forward straight to extern functions bound to the app's own binary through
 * "__Internal". Integer and boolean values go through PlayerPrefs instead, despite the Keychain
 * names. String reads use a two-call protocol: ask native code for a length, then fill a pinned
 * buffer of that size. Android haptics go through a lazily built helper that keeps its Java
 * handles for the rest of the session.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

public static class Native
{
    /// <summary>
    /// Created on the first haptic call and reused afterwards, so the Java lookups run only once.
    /// </summary>
    private static HapticFeedbackManager mHapticFeedbackManager;

    /// <summary>
    /// Reports the byte length of the value stored under key; the caller treats zero as no value.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "_GetKeychainObjectLength", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong _GetKeychainObjectLength(string key);

    /// <summary>
    /// Takes no key, so it must follow _GetKeychainObjectLength for the same key; the caller then
    /// decodes that many bytes from outData.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "_GetKeychainObject", CallingConvention = CallingConvention.Cdecl)]
    private static extern void _GetKeychainObject(IntPtr outData);

    [DllImport("__Internal", EntryPoint = "_SetKeychainObject", CallingConvention = CallingConvention.Cdecl)]
    private static extern void _SetKeychainObject(string key, string value);

    [DllImport("__Internal", EntryPoint = "_StartStorekit", CallingConvention = CallingConvention.Cdecl)]
    private static extern void _StartStorekit();

    [DllImport("__Internal", EntryPoint = "_PollStorekit", CallingConvention = CallingConvention.Cdecl)]
    private static extern int _PollStorekit();

    [DllImport("__Internal", EntryPoint = "_GetProducts", CallingConvention = CallingConvention.Cdecl)]
    private static extern void _GetProducts(string[] productIds, int count);

    [DllImport("__Internal", EntryPoint = "_PurchaseProduct", CallingConvention = CallingConvention.Cdecl)]
    private static extern int _PurchaseProduct(string productId);

    [DllImport("__Internal", EntryPoint = "_Restore", CallingConvention = CallingConvention.Cdecl)]
    private static extern void _Restore();

    [DllImport("__Internal", EntryPoint = "_ShowSimpleAlert", CallingConvention = CallingConvention.Cdecl)]
    private static extern void _ShowSimpleAlert(string text);

    [DllImport("__Internal", EntryPoint = "_Share", CallingConvention = CallingConvention.Cdecl)]
    private static extern void _Share();

    public static bool AndroidHapticFeedback()
    {
        if (mHapticFeedbackManager == null)
        {
            mHapticFeedbackManager = new HapticFeedbackManager();
        }
        return mHapticFeedbackManager.Execute();
    }

    /// <summary>
    /// The index argument is ignored; every call triggers the same Android virtual-key feedback.
    /// </summary>
    public static void HapticFeedback(int index)
    {
        AndroidHapticFeedback();
    }

    public static void SetKeychainString(string key, string value)
    {
        _SetKeychainObject(key, value);
    }

    /// <summary>
    /// Stored in PlayerPrefs rather than through native code, unlike SetKeychainString.
    /// </summary>
    public static void SetKeychainInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static void SetKeychainBool(string key, bool value)
    {
        SetKeychainInt(key, value ? 1 : 0);
    }

    public static string GetKeychainString(string key)
    {
        return GetKeychainObject(key);
    }

    public static int GetKeychainInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    /// <summary>
    /// Only a stored 1 reads as true; a stored 2, for example, gives false.
    /// </summary>
    public static bool GetKeychainBool(string key, bool defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    /// <summary>
    /// Returns true only when the PlayerPrefs flag is absent or not 1, then writes it. Later calls,
    /// including those in later launches, return false.
    /// </summary>
    public static bool GetFirstLaunch()
    {
        const string launchedKey = "HasLaunchedOnce";
        if (GetKeychainBool(launchedKey, false))
        {
            return false;
        }
        SetKeychainBool(launchedKey, true);
        return true;
    }

    public static void StartStorekit()
    {
        _StartStorekit();
    }

    public static int PollStorekit()
    {
        return _PollStorekit();
    }

    /// <summary>
    /// Passes the count alongside the array because the native side receives no managed length; a
    /// null array throws before the native call.
    /// </summary>
    public static void GetProducts(string[] productIds)
    {
        _GetProducts(productIds, productIds.Length);
    }

    public static int PurchaseProduct(string productId)
    {
        return _PurchaseProduct(productId);
    }

    public static void Restore()
    {
        _Restore();
    }

    public static void ShowSimpleAlert(string text)
    {
        _ShowSimpleAlert(text);
    }

    public static void ShowRate()
    {
        UnityEngine.iOS.Device.RequestStoreReview();
    }

    public static void OpenSyraroInstagram()
    {
        Application.OpenURL("instagram://user?username=syrarogames");
    }

    public static void OpenBelvotecInstagram()
    {
        Application.OpenURL("instagram://user?username=belvotecgames");
    }

    public static void Share()
    {
        _Share();
    }

    /// <summary>
    /// Returns null when the file is missing instead of throwing; otherwise decodes the whole file
    /// as UTF-8.
    /// </summary>
    public static string ReadFileText(string fileName)
    {
        string path = Application.persistentDataPath + "/" + fileName;
        if (!File.Exists(path))
        {
            Debug.Log("read file NULL");
            return null;
        }
        return File.ReadAllText(path, Encoding.UTF8);
    }

    /// <summary>
    /// Logs the full text before writing, then replaces any existing file at that path.
    /// </summary>
    public static void WriteFileText(string fileName, string text)
    {
        Debug.Log("write " + fileName + ": " + text);
        File.WriteAllText(Application.persistentDataPath + "/" + fileName, text);
    }

    public static void WriteFileBytes(string fileName, byte[] bytes)
    {
        File.WriteAllBytes(Application.persistentDataPath + "/" + fileName, bytes);
    }

    /// <summary>
    /// Example: if native code reports 5, a 5-byte buffer is pinned, filled and decoded as UTF-8. A
    /// reported length of 0 returns null without making the second native call.
    /// </summary>
    private static unsafe string GetKeychainObject(string key)
    {
        ulong length = _GetKeychainObjectLength(key);
        if (length == 0)
        {
            return null;
        }

        sbyte[] buffer = new sbyte[length];
        // Pinning stops the garbage collector from moving the buffer while native code writes
        // through the pointer.
        fixed (sbyte* data = buffer)
        {
            _GetKeychainObject((IntPtr)data);
            return new string(data, 0, (int)length, Encoding.UTF8);
        }
    }

    private class HapticFeedbackManager
    {
        private int HapticFeedbackConstantsKey;
        private AndroidJavaObject UnityPlayer;

        /// <summary>
        /// Reads the VIRTUAL_KEY constant and the current activity's mUnityPlayer field once; this
        /// needs the Android Java classes to be available.
        /// </summary>
        public HapticFeedbackManager()
        {
            HapticFeedbackConstantsKey = new AndroidJavaClass("android.view.HapticFeedbackConstants").GetStatic<int>("VIRTUAL_KEY");
            UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
                .GetStatic<AndroidJavaObject>("currentActivity")
                .Get<AndroidJavaObject>("mUnityPlayer");
        }

        /// <summary>
        /// Passes performHapticFeedback's result straight back to AndroidHapticFeedback's caller.
        /// </summary>
        public bool Execute()
        {
            return UnityPlayer.Call<bool>("performHapticFeedback", HapticFeedbackConstantsKey);
        }
    }
}
