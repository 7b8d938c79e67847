using UnityEngine;

public class NativeOs
{
    public delegate void ShowAlertDelegate(int result);
    static ShowAlertDelegate _showAlertCallback = null;

#if UNITY_ANDROID
    private const string UTILS_JAVA_CLASS = "com.lorrerel.framework.Native";
#endif

    private static void _CallAndroidApi(string apiName, params object[] args)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        using (AndroidJavaObject javaObj = new AndroidJavaObject(UTILS_JAVA_CLASS)) {
            javaObj.Call (apiName, args);
        }
#endif
    }

    private static bool _CallAndroidApiReturnBool(string apiName, params object[] args)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        using (AndroidJavaObject javaObj = new AndroidJavaObject(UTILS_JAVA_CLASS)) {
            return javaObj.Call<bool> (apiName, args);
        }
#else
        return false;
#endif
    }

    private static int _CallAndroidApiReturnInt(string apiName, params object[] args)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        using (AndroidJavaObject javaObj = new AndroidJavaObject(UTILS_JAVA_CLASS)) {
            return javaObj.Call<int> (apiName, args);
        }
#else
        return 0;
#endif
    }

    // extract asset

    public static void CopyStreamingAssetToTargetDir(string relativeFilePath, string to)
    {
        _CallAndroidApi("CopyAssetFromAssetsDirectory", relativeFilePath, to);
    }

    public static void CopyStreamingAssetToTargetDirAsync(string relativeFilePath, string to)
    {
        _CallAndroidApi("CopyAssetFromAssetsDirectoryAsync", relativeFilePath, to);
    }

    public static void CopyObbAssetToTargetDir(string obbFileName, string relativeFilePath, string to)
    {
        _CallAndroidApi("CopyAssetFromObbDirectory", obbFileName, relativeFilePath, to);
    }

    public static void CopyObbAssetToTargetDirAsync(string obbFileName, string relativeFilePath, string to)
    {
        _CallAndroidApi("CopyAssetFromObbDirectoryAsync", obbFileName, relativeFilePath, to);
    }

    public static bool IsAssetsCopied()
    {
        return _CallAndroidApiReturnBool("IsAssetsCopiedFinished");
    }

    public static bool IsLastAsyncOpFinished()
    {
        return _CallAndroidApiReturnBool("IsLastAsyncOpFinished");
    }

    public static int GetErrorCode()
    {
        return _CallAndroidApiReturnInt("GetErrorCode");
    }

    // progress
    public static int GetLastActionProgress()
    {
        return _CallAndroidApiReturnInt("GetLastActionProgress");
    }


    public static int GetSDFreeSize()
    {
        return _CallAndroidApiReturnInt("getSDFreeSize");
    }

    public static int GetInternalFreeSize()
    {
        return _CallAndroidApiReturnInt("getInternalFreeSize");
    }

    public static int GetFreeSize(string path)
    {
        return _CallAndroidApiReturnInt("getFreeSize", path);
    }
}
