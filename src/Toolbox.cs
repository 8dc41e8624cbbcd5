using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>
/// Holds the managers that live across scenes; each registers itself here in its Awake.
/// </summary>
public class Toolbox : Singleton<Toolbox>
{
    public StatePersister statePersister;
    public SoundManager soundManager;
    public InAppManager inAppManager;

    /// <summary>
    /// Signs the player in to the game service.
    /// </summary>
    public static void RunGameCenter()
    {
        NPBinding.GameServices.LocalUser.Authenticate((success, error) => {
            Debug.Log("Game services sign-in: " + (success ? "done" : error));
        });
    }
}
