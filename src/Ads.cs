using GoogleMobileAds.Api;
using UnityEngine;

/// <summary>
/// Shows a bottom banner, or, when IsInterstitial is set, one full-screen ad per scene load unless
/// ad removal has been bought.
/// </summary>
public class Ads : MonoBehaviour
{
    private BannerView bannerView;
    public bool IsInterstitial;

    public string appId;
    public string adUnitId;
    public string adUnitInterstitialId;
    private bool _isShownInterstitial;

    private InterstitialAd _interstitial;

    // Start is called before the first frame update
    private void Start()
    {
        MobileAds.Initialize(appId);
        if (!IsInterstitial)
        {
            RequestBanner();
        }
        else
        {
            RequestInterstitial();
        }
    }

    private void Update()
    {
        // Polls every frame until the interstitial is shown once. It waits for the purchase state
        // to load so that a player who bought ad removal never sees the ad.
        if (IsInterstitial && !_isShownInterstitial)
        {
            if (AdsRemover.IsLoaded)
            {
                if (!AdsRemover.GetPurchased())
                {
                    ShowInterstitial();
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (bannerView != null)
        {
            bannerView.Destroy();
        }
    }

    private void RequestBanner()
    {
        // Create a 320x50 banner at the bottom of the screen.
        bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
        // Create an empty ad request.
        var request = new AdRequest.Builder().Build();
        // Load the banner with the request.
        bannerView.LoadAd(request);
    }

    private void RequestInterstitial()
    {
        _isShownInterstitial = false;
        // Initialize an InterstitialAd.
        _interstitial = new InterstitialAd(adUnitInterstitialId);

        // Create an empty ad request.
        var request = new AdRequest.Builder().Build();
        // Load the interstitial with the request.
        _interstitial.LoadAd(request);
    }

    public void ShowInterstitial()
    {
        // Loading is asynchronous. While the ad is still loading this only logs, and Update
        // retries on the next frame.
        if (_interstitial.IsLoaded())
        {
            _interstitial.Show();
            _isShownInterstitial = true;
        }
        else
        {
            Debug.Log("Interstitial is not ready yet.");
        }
    }
}
