// Stand-in for the VoxelBusters NativePlugins (game services sign-in and leaderboards, share sheet).
// Not its code: no platform service; a local player signs in, boards keep the scores reported
// here, and what the platform would show is printed before the callback.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eLeaderboardTimeScope { TODAY }
    public enum eShareResult { CLOSED }

    public static class NPBinding
    {
        public static GameServices GameServices { get; } = new GameServices();
        public static NativeUI UI { get; } = new NativeUI();
        public static Sharing Sharing { get; } = new Sharing();
    }

    public class LocalUser
    {
        public bool IsAuthenticated { get; private set; }
        public string Name => "Player";

        public void Authenticate(Action<bool, string> onCompletion)
        {
            // Sign-in always succeeds at once in this stub, with no platform prompt, unlike the
            // real plug-in, where the platform's service answers and sign-in can fail.
            IsAuthenticated = true;
            Console.WriteLine($"[game services] signed in as {Name}");
            onCompletion?.Invoke(true, null);
        }
    }

    public class GameServices
    {
        readonly Dictionary<string, long> _boards = new Dictionary<string, long>();
        public LocalUser LocalUser { get; } = new LocalUser();

        /// <summary>A board keeps the player's highest score.</summary>
        public void ReportScoreWithGlobalID(string leaderboardID, long score, Action<bool, string> onCompletion)
        {
            _boards[leaderboardID] = Math.Max(score, _boards.GetValueOrDefault(leaderboardID));
            Console.WriteLine($"[game services] {leaderboardID}: reported {score}");
            onCompletion?.Invoke(true, null);
        }

        public void ShowLeaderboardUIWithGlobalID(string leaderboardID, eLeaderboardTimeScope timeScope, Action<string> onCompletion)
        {
            Console.WriteLine($"[leaderboard] {leaderboardID} ({timeScope})");
            if (_boards.TryGetValue(leaderboardID, out var score)) Console.WriteLine($"[leaderboard] 1. {LocalUser.Name} {score}");
            onCompletion(null);
        }
    }

    public class NativeUI
    {
        public void SetPopoverPointAtLastTouchPosition() { }
    }

    public class ShareSheet
    {
        public string Text;
        public string URL;
        internal Texture2D image;
        public void AttachImage(Texture2D texture) => image = texture;
    }

    public class Sharing
    {
        public void ShowView(ShareSheet sheet, Action<eShareResult> onCompletion)
        {
            Console.WriteLine($"[share] {sheet.Text} {sheet.URL}" + (sheet.image != null ? $" with image {sheet.image.name}" : ""));
            // The callback always gets CLOSED in this stub, whatever was shared, unlike the real
            // share sheet, which reports what the player did.
            onCompletion(eShareResult.CLOSED);
        }
    }
}
