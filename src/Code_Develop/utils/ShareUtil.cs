/*
 * Shares text or images through a native Android plugin. In the editor and on other non-iOS
 * platforms it logs the text or opens the image path instead; on an iOS device neither branch
 * runs. Screenshots are taken by coroutines on a lazily created persistent singleton, saved as PNG
 * to one fixed file in persistentDataPath, then shared like ShareTexture. isSharing rejects a new
 * ShareShot while a capture is running.
 */
using UnityEngine;
using System.Collections;
using System.IO;


public class ShareUtil : MonoBehaviour
{

    private static ShareUtil _inst;
    /// <summary>
    /// Created on first access as a persistent "ShareUtil" object, since coroutines need a live
    /// MonoBehaviour.
    /// </summary>
    public static ShareUtil Instance
    {
        get
        {
            if (_inst == null)
            {
                var go = new GameObject("ShareUtil");
                DontDestroyOnLoad(go);
                _inst = go.AddComponent<ShareUtil>();
            }

            return _inst;
        }
    }


    /// <summary>
    /// Set by both capture coroutines for their whole run; only ShareShot checks it.
    /// </summary>
    bool isSharing;
    public void ShareText(string title, string content)
    {
        if (!Application.isEditor && Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass cls = new AndroidJavaClass("com.pw.plugin.SharePlugin");
            cls.CallStatic("ShareText", title, content);
        }
        else if( Application.isEditor || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            Debug.LogError("ShareText:" + content); 
        }
    }

    public void ShareTexture(string texturePath, string title)
    {
        // A missing file is logged and nothing is shared.
        if(!File.Exists(texturePath))
        {
            Debug.Log("ShareTexture not exits: "+texturePath);
            return;
        }

        if (!Application.isEditor && Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass cls = new AndroidJavaClass("com.pw.plugin.SharePlugin");
            cls.CallStatic("ShareImage", texturePath, title);
            Debug.Log("File exits: " + File.Exists(texturePath) + " --- "+texturePath);
        }
        else if (Application.isEditor || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            // Outside Android the path is handed to Application.OpenURL.
            Application.OpenURL(texturePath);
        }
    }

    public void ShareShot(string title, int w = 0, int h = 0,Camera camera=null)
    {
        if(isSharing)
        {
            Debug.Log("ShareUtil is working!");
            return;
        }

        // Zero or negative sizes fall back to the full screen size.
        if (w <= 0)
            w = Screen.width;
        if (h <= 0)
            h = Screen.height;

        // Without a camera the visible screen is read back; with one, only that camera is rendered
        // into an offscreen texture.
        if(camera==null)
            StartCoroutine(TakeScreenShotAndShare(0.2f, title, w, h));
        else
            StartCoroutine(TakeCameraShotAndShare(0.2f, title,camera, w, h));
    }

    IEnumerator TakeScreenShotAndShare(float delay, string title, int width, int height)
    {
        isSharing = true;
        yield return new WaitForSeconds(delay);
        // Waiting for end of frame lets ReadPixels read the finished frame. Reading starts at the
        // lower-left corner, so smaller sizes keep the bottom-left region.
        yield return new WaitForEndOfFrame();
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, true);

        texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        texture.Apply();
        byte[] dataToSave = texture.EncodeToPNG();
        Destroy(texture);
        // The same file is overwritten by every capture.
        string fileName = "pw_share_image.png";
        var filePath = Application.persistentDataPath + "/" + fileName;
        File.WriteAllBytes(filePath, dataToSave);

        if (!Application.isEditor && Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass cls = new AndroidJavaClass("com.pw.plugin.SharePlugin");
            cls.CallStatic("ShareImage", filePath, title);
            Debug.Log("File exits: " + File.Exists(filePath) + " --- " + filePath);
        }
        else if (Application.isEditor || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL(filePath);
        }

        isSharing = false;
    }

    /// <summary>
    /// Reused while the screen size is unchanged, otherwise destroyed and recreated at screen size.
    /// </summary>
    private RenderTexture renderTexture;
    IEnumerator TakeCameraShotAndShare(float delay, string title, Camera camera, int width, int height)
    {
        isSharing = true;
        yield return new WaitForSeconds(delay);

        int screenWidth = Screen.width;
        int screenHeight = Screen.height;
        if (renderTexture == null || renderTexture.width != screenWidth || renderTexture.height != screenHeight)
        {
            Destroy(renderTexture);
            renderTexture = new RenderTexture(screenWidth, screenHeight, 24);
            renderTexture.antiAliasing = 1;
            renderTexture.filterMode = FilterMode.Bilinear;
            renderTexture.wrapMode = TextureWrapMode.Clamp;
            renderTexture.useMipMap = false;
        }
        camera.targetTexture = renderTexture;
        camera.Render();
        // Making it active makes ReadPixels read the rendered texture instead of the screen; both
        // target and active are reset after reading.
        RenderTexture.active = renderTexture;

        // Both sizes are scaled by Screen.width/1200 and capped at the screen, then the centred
        // rectangle is read. On a 1080x1920 screen, width 1000 gives 1000×1080/1200 = 900 pixels,
        // starting at x = 90.
        int realW = Mathf.Min(screenWidth, width*screenWidth/1200);
        int realH = Mathf.Min(screenHeight, height*screenWidth/1200);
        Texture2D texture = new Texture2D(realW, realH, TextureFormat.RGB24, true);
        texture.ReadPixels(new Rect((screenWidth-realW)*0.5f, (screenHeight-realH)*0.5f, realW, realH), 0, 0);
        camera.targetTexture = null;
        RenderTexture.active = null;
        texture.Apply();
        byte[] dataToSave = texture.EncodeToPNG();
        Destroy(texture);
        string fileName = "pw_share_image.png";
        var filePath = Application.persistentDataPath + "/" + fileName;

        File.WriteAllBytes(filePath, dataToSave);

        if (!Application.isEditor && Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass cls = new AndroidJavaClass("com.pw.plugin.SharePlugin");
            cls.CallStatic("ShareImage", filePath, title);
            Debug.Log("File exits: " + File.Exists(filePath) + " --- " + filePath);
        }
        else if (Application.isEditor || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL(filePath);
        }

        isSharing = false;
    }

}
