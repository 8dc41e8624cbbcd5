using UnityEngine;

public static class Vibration {
	/// <summary>
	/// These statics are built on first use of the class through Android Java calls.
	/// </summary>
	public static AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
	public static AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
	public static AndroidJavaObject vibrator = currentActivity.Call<AndroidJavaObject>("getSystemService", "vibrator");

	public static void Vibrate() {
		if (IsAndroid ())
			vibrator.Call ("vibrate");
		else
			Handheld.Vibrate ();
	}

	public static void Vibrate(long milliseconds) {
		if (IsAndroid ())
			vibrator.Call ("vibrate", milliseconds);
		else
			Handheld.Vibrate ();
	}

	/// <summary>
	/// On Android, repeat is passed through to the system call; anywhere else the pattern is
	/// ignored and a single default vibration plays.
	/// </summary>
	public static void Vibrate(long[] pattern, int repeat) {
		if (IsAndroid ())
			vibrator.Call ("vibrate", pattern, repeat);
		else
			Handheld.Vibrate ();
	}

	public static bool HasVibrator() {
		return IsAndroid ();
	}

	public static void Cancel() {
		if (IsAndroid ())
			vibrator.Call ("cancel");
	}

	/// <summary>
	/// This tells whether the device has a vibrator, not whether the platform is Android.
	/// </summary>
	private static bool IsAndroid() {
		return vibrator.Call<bool>("hasVibrator");
	}
}
