// Stand-in for the video-ad service (not the ad SDK): no ad is available until the host says one
// has loaded; showing it plays for a few seconds of frames and uses it up.
using UnityEngine;

public class TapJoyAdVideo : MonoBehaviour
{
    private static TapJoyAdVideo instance;

    public bool contentLoaded;
    public bool isAdPlaying;
    public float adSeconds = 3f;
    private float adTimeLeft;

    public static TapJoyAdVideo Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<TapJoyAdVideo>();
            return instance;
        }
    }

    public bool IsContentAvailable()
    {
        return contentLoaded;
    }

    public void ShowVideoAd()
    {
        if (!contentLoaded)
            return;
        contentLoaded = false;
        isAdPlaying = true;
        adTimeLeft = adSeconds;
    }

    private void Update()
    {
        if (isAdPlaying && (adTimeLeft -= Time.deltaTime) <= 0)
            isAdPlaying = false;
    }
}
