// Stand-in for the Google Mobile Ads SDK (not the SDK): an ad request loads at once with a blank ad;
// a banner shows once loaded and an interstitial when Show is called. Each ad shown is recorded in
// ShownAds, which the start prints on screen.
using System.Collections.Generic;

namespace GoogleMobileAds
{
    /// <summary>Not part of the SDK: the ads shown since the start last printed the screen.</summary>
    public static class ShownAds
    {
        public static readonly List<string> List = new List<string>();
    }
}

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Top, Bottom, Center }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public int Width { get; private set; }
        public int Height { get; private set; }
        public AdSize(int width, int height) { Width = width; Height = height; }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class BannerView
    {
        readonly string _adUnitId;
        readonly AdPosition _position;
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { _adUnitId = adUnitId; _position = position; }
        public void LoadAd(AdRequest request) { ShownAds.List.Add("banner " + _adUnitId + " at the " + _position.ToString().ToLower()); }
        public void Destroy() { }
    }

    public class InterstitialAd
    {
        readonly string _adUnitId;
        bool _loaded;
        public InterstitialAd(string adUnitId) { _adUnitId = adUnitId; }
        public void LoadAd(AdRequest request) { _loaded = true; }
        public bool IsLoaded() { return _loaded; }
        public void Show()
        {
            if (!_loaded) return;
            _loaded = false;
            ShownAds.List.Add("interstitial " + _adUnitId);
        }
    }
}
