// Stand-in for the publisher's SDK (namespace HM): ads, analytics and remote settings.
// Not its code. No ad network: no interstitial is ever shown; a rewarded video is ready while the
// connection is up and is reported watched; banners and events are printed. Remote settings are
// read from RSettings.txt, which ships with the game's code and is copied beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace HM
{
    public enum AnalyticsNetwork { ForAnalytics }

    public class AdsManager
    {
        public static AdsManager Instance { get; } = new AdsManager();
        public static event Action OnFullscreenStarted;
        public static event Action OnFullscreenFinished;

        public bool StartAdAtPlace(string place) => false;
        public void ShowBanner() => Console.WriteLine("[ads] banner");
        public void CancelBanner() => Console.WriteLine("[ads] banner hidden");
        public void CancelAllAds() => Console.WriteLine("[ads] cancel all");

        public bool IsRewardedAdAvailable(string place = null) => Application.internetReachability != NetworkReachability.NotReachable;

        public void StartRewardedAd(Action<string, bool> onFinished, string place = null)
        {
            if (!IsRewardedAdAvailable(place))
            {
                Console.WriteLine("[ads] no rewarded video");
                onFinished(place, false);
                return;
            }
            OnFullscreenStarted?.Invoke();
            Console.WriteLine("[ads] rewarded video watched");
            onFinished(place, true);
            OnFullscreenFinished?.Invoke();
        }

        public void TrackEvent(string eventName, Dictionary<string, object> parameters = null,
            AnalyticsNetwork network = AnalyticsNetwork.ForAnalytics) => Console.WriteLine($"[analytics] {eventName}");
    }

    public static class RSettings
    {
        static Dictionary<string, string> _values;

        static string Value(string key)
        {
            _values ??= File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "RSettings.txt"))
                .Where(l => l.Contains('=') && !l.StartsWith("#")).Select(l => l.Split('=', 2))
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            return _values[key];
        }

        public static int GetInt(string key) => int.Parse(Value(key));
        public static float GetFloat(string key) => float.Parse(Value(key), System.Globalization.CultureInfo.InvariantCulture);

        public static int[] GetIntArray(string key) =>
            Value(key).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
    }
}
