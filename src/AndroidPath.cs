/*
 * Reads the device's external storage root through Android's Java Environment class and returns
 * its absolute path, with the bool result telling whether that worked.
 */
using UnityEngine;

public static class AndroidPath
{
    public static bool GetFilesPath(out string path)
    {
        try {
            AndroidJavaClass envClass = new AndroidJavaClass("android.os.Environment");
            AndroidJavaObject exStorageDirClass = envClass.CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
            path = exStorageDirClass.Call<string>("getAbsolutePath");
            return true;
        } catch {
            // If any of the Java calls throws, the error is logged, the out parameter is set to
            // null and the caller gets false.
            Debug.LogError("can't access getExternalStorageDirectory");
            path = null;
            return false;
        }
    }
}
