using UnityEngine;

class EveryplayThumbnailManager : MonoBehaviour
{
    public int thumbnailWidth = 128;
    public bool pixelPerfect = false;
    public TextureFormat textureFormat = TextureFormat.RGBA32;

    private int thumbnailHeight;
    private bool npotSupported = false;
    private bool initialized = false;

    public float aspectRatio { get; private set; }
    public Texture2D thumbnailTexture { get; private set; }
    public Vector2 thumbnailScale { get; private set; }

    // Use this for initialization
    void Start ()
    {
        Initialize();
    }

    public void Initialize()
    {
        // Runs once, and only where recording is supported; otherwise the texture stays null.
        if (!initialized && Everyplay.IsRecordingSupported())
        {
            // Make sure thumbnailWidth is in a sane range
            thumbnailWidth = Mathf.Clamp(thumbnailWidth, 32, 2048);

            // Short side over long side, so the value is at most 1 in either orientation. E.g.
            // 1920x1080 gives 0.5625, so a width of 128 gives a height of 72.
            aspectRatio = (float)Mathf.Min(Screen.width, Screen.height) / (float)Mathf.Max(Screen.width, Screen.height);

            // Calculate thumbnail height from thumbnailWidth and aspect ratio
            thumbnailHeight = (int)(thumbnailWidth * aspectRatio);
    
            // Check if non power of two textures are supported
            npotSupported = false;
            npotSupported = (SystemInfo.npotSupport == NPOTSupport.None) ? false : true;

            // Calculate next power of two width/height
            int nextPowerOfTwoWidth = Mathf.NextPowerOfTwo(thumbnailWidth);
            // Without NPOT support, e.g. 128x72 becomes 128x128.
            int nextPowerOfTwoHeight = Mathf.NextPowerOfTwo(thumbnailHeight);

            // Create thumbnail texture
            thumbnailTexture = new Texture2D((npotSupported) ? thumbnailWidth : nextPowerOfTwoWidth,
                                             (npotSupported) ? thumbnailHeight : nextPowerOfTwoHeight,
                                             textureFormat,
                                             false);

            // Start out with a clamped wrapmode, repeat can leave weird artifacts around the edges
            thumbnailTexture.wrapMode = TextureWrapMode.Clamp;
            Everyplay.SetThumbnailTargetTexture(thumbnailTexture);
            // Must follow texture creation, since it reads npotSupported and thumbnailHeight.
            SetThumbnailTargetSize();

            initialized = true;
        }
    }

    private void SetThumbnailTargetSize()
    {
        int nextPowerOfTwoWidth = Mathf.NextPowerOfTwo(thumbnailWidth);
        int nextPowerOfTwoHeight = Mathf.NextPowerOfTwo(thumbnailHeight);

        // Target the thumbnail capture thread to write into our texture at thumbnailWidth x thumbnailHeight
        if (npotSupported)
        {
            // The texture matches the thumbnail exactly, so no UV scale is needed.
            Everyplay.SetThumbnailTargetTextureWidth(thumbnailWidth);
            Everyplay.SetThumbnailTargetTextureHeight(thumbnailHeight);
            thumbnailScale = new Vector2(1, 1);

        }
        else if (pixelPerfect)
        {
            // Captures into the thumbnail-sized corner of the power-of-two texture. thumbnailScale
            // is the used UV fraction, e.g. 72/128 = 0.5625 in height.
            Everyplay.SetThumbnailTargetTextureWidth(thumbnailWidth);
            Everyplay.SetThumbnailTargetTextureHeight(thumbnailHeight);
            thumbnailScale = new Vector2((float)thumbnailWidth/nextPowerOfTwoWidth, (float)thumbnailHeight/nextPowerOfTwoHeight);

        }
        else
        {
            // Fills the whole power-of-two texture, so the image is stretched to it.
            Everyplay.SetThumbnailTargetTextureWidth(nextPowerOfTwoWidth);
            Everyplay.SetThumbnailTargetTextureHeight(nextPowerOfTwoHeight);
            thumbnailScale = new Vector2(1, 1);
        }
    }

    /// <summary>
    /// The texture made in Initialize is destroyed here; Unity does not free it along with the
    /// component.
    /// </summary>
    void OnDestroy()
    {
        if (initialized)
        {
            if (thumbnailTexture)
                Destroy(thumbnailTexture);

            thumbnailTexture = null;
            initialized = false;
        }
    }
}
