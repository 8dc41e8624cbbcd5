public enum TapticImpact {
    Heavy
}

public enum TapticNotification {
    Error
}

/// <summary>
/// Haptic feedback through Vibration, only while the player has haptics on.
/// </summary>
public static class TapticManager {

    public static void Impact(TapticImpact impact) {
        if (Singleton<Toolbox>.Instance.statePersister.TapticEnabled) {
            Vibration.Vibrate(50);
        }
    }

    public static void Notification(TapticNotification notification) {
        if (Singleton<Toolbox>.Instance.statePersister.TapticEnabled) {
            Vibration.Vibrate(new long[] { 0, 100, 100, 100 }, -1);
        }
    }
}
