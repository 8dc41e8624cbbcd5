using UnityEngine;

public static class Vibration {
	/// <summary>
	/// On an Android device these statics are built on first use of the class through Android Java
	/// calls; anywhere else, the editor included, they stay null.
	/// </summary>
#if UNITY_ANDROID && !UNITY_EDITOR
	public static AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
	public static AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
	public static AndroidJavaObject vibrator = currentActivity.Call<AndroidJavaObject>("getSystemService", "vibrator");
#else
	public static AndroidJavaClass unityPlayer;
	public static AndroidJavaObject currentActivity;
	public static AndroidJavaObject vibrator;
#endif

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
	/// This tells whether the device is an Android one with a vibrator.
	/// </summary>
	private static bool IsAndroid() {
		return vibrator != null && vibrator.Call<bool>("hasVibrator");
	}
}
