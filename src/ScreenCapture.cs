using UnityEngine;

public class ScreenCapture
{
    /// <summary>
    /// Renders the main camera into an off-screen texture of the given size, 160x120 by default;
    /// the caller owns the returned texture.
    /// </summary>
    public static Texture2D CaptureScreenshot(int resWidth = 160, int resHeight = 120)
    {
        //set the main Camera as the camera to capture.
        Camera cam = Camera.main;

        //create a temporary RenderTexture with the respective quality/dimensions
        RenderTexture renderTexture = new RenderTexture(resWidth, resHeight, 24);

        //assign the renderTexture as the targetTexture of the camera - as if you want to render a normal "shot"
        cam.targetTexture = renderTexture;

        //create new texture which we will read the RenderTexture info into.
        Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                
        //let's render the picture
        cam.Render();

        // Make the given RenderTexture the active one and pull the pixel information from it into the texture.
        RenderTexture.active = renderTexture;
        // ReadPixels reads from RenderTexture.active, so that must be set first.
        screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        screenShot.Apply();

        // cleanup

        //detach RenderTexture from Camera.
        cam.targetTexture = null;

        // release reference to RenderTexture
        RenderTexture.active = null;

        // destroy the RenderTexture
        Object.Destroy(renderTexture);
        
        return screenShot;
    }
}
