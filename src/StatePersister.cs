using System;
using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>
/// The player's data, kept in PlayerPrefs; the tuning values and the character list, set in the
/// splash scene; and the state of the current run. Survives scene loads and registers itself in
/// Toolbox.
/// </summary>
public class StatePersister : MonoBehaviour {

    public enum OpensFor {
        Coins,
        Money,
        CoinsAndMoney,
        Video
    }

    [Serializable]
    public class CharInfo {
        public string name;
        public string iapPostfix;
        public OpensFor opensFor;
        /// <summary>Index into CoinPrices.</summary>
        public int priceTier;
        /// <summary>Videos to watch for a character that opens for videos.</summary>
        public int price;
        public InAudioNode sliderSound;
        public InAudioNode superSound;
    }

    [Header("Characters")]
    public CharInfo[] chars;
    public int[] CoinPrices;

    [Header("Game speed")]
    public float InitialGameTurnInterval;
    public float MinimumGameTurnInterval;
    public float GameTurnDecrementPhaseOne;
    public float GameTurnDecrementPhaseTwo;
    public float GameTurnAccelerationDecrement;
    public float PhaseOneTime;
    public int ChanceToPassPlacingNewEnemy;

    [Header("Coins")]
    public float GetCoinFactor;
    public bool DoubleCoinsEnabled;
    public int CoinsForVideo;

    [Header("Links")]
    public bool isMarketingBuild;
    public string TextForSharing;
    public string URLForSharingAndroid;
    public string URLPrivacy;
    public string URLTerms;

    [HideInInspector] public Constants.GameState gameState;
    [HideInInspector] public bool readyForSuperStrike;
    [HideInInspector] public int totalCoinsLastValue;
    [HideInInspector] public bool LootBoxShowed;

    void Awake() {
        DontDestroyOnLoad(gameObject);
        Singleton<Toolbox>.Instance.statePersister = this;
    }

    public bool TutorialPassed { get { return GetBool("TutorialPassed", false); } set { SetBool("TutorialPassed", value); } }
    public bool TermsAndPrivacyAccepted { get { return GetBool("TermsAndPrivacyAccepted", false); } set { SetBool("TermsAndPrivacyAccepted", value); } }
    public bool SoundEnabled { get { return GetBool("SoundEnabled", true); } set { SetBool("SoundEnabled", value); } }
    public bool MusicEnabled { get { return GetBool("MusicEnabled", true); } set { SetBool("MusicEnabled", value); } }
    public bool TapticEnabled { get { return GetBool("TapticEnabled", true); } set { SetBool("TapticEnabled", value); } }
    public bool RemoveAllAdsBought { get { return GetBool("RemoveAllAdsBought", false); } set { SetBool("RemoveAllAdsBought", value); } }
    public bool UnlockAllHeroesBought { get { return GetBool("UnlockAllHeroesBought", false); } set { SetBool("UnlockAllHeroesBought", value); } }
    public bool UnlockAllHeroesRemoveAdsBought { get { return GetBool("UnlockAllHeroesRemoveAdsBought", false); } set { SetBool("UnlockAllHeroesRemoveAdsBought", value); } }
    public int CurrentCharIndex { get { return PlayerPrefs.GetInt("CurrentCharIndex"); } set { PlayerPrefs.SetInt("CurrentCharIndex", value); } }
    public int TotalCoins { get { return PlayerPrefs.GetInt("TotalCoins"); } set { PlayerPrefs.SetInt("TotalCoins", value); } }
    /// <summary>Chests opened so far.</summary>
    public int LootBoxCounter { get { return PlayerPrefs.GetInt("LootBoxCounter"); } set { PlayerPrefs.SetInt("LootBoxCounter", value); } }

    /// <summary>
    /// A new best is also reported to the "BEST_SCORE" board while the player is signed in.
    /// </summary>
    public int BestScore {
        get { return PlayerPrefs.GetInt("BestScore"); }
        set {
            PlayerPrefs.SetInt("BestScore", value);
            if (NPBinding.GameServices.LocalUser.IsAuthenticated) {
                NPBinding.GameServices.ReportScoreWithGlobalID("BEST_SCORE", value, null);
            }
        }
    }

    /// <summary>
    /// The first character is open from the start; the others once opened, or after an unlock-all
    /// purchase.
    /// </summary>
    public bool CharOpened(CharInfo character) {
        return character == chars[0] || UnlockAllHeroesBought || UnlockAllHeroesRemoveAdsBought
               || GetBool("CharOpened_" + character.iapPostfix, false);
    }

    public CharInfo GetCharByIndex(int index) {
        return chars[index];
    }

    public CharInfo GetCharByIap(string iapPostfix) {
        return Array.Find(chars, c => c.iapPostfix == iapPostfix);
    }

    public void OpenChar(int index) {
        OpenCharByIAPPostfix(chars[index].iapPostfix);
    }

    public void OpenCharByIAPPostfix(string iapPostfix) {
        SetBool("CharOpened_" + iapPostfix, true);
    }

    public int GetCharVideoCount(CharInfo character) {
        return PlayerPrefs.GetInt("CharVideos_" + character.iapPostfix);
    }

    public void SetCharVideoCount(CharInfo character, int count) {
        PlayerPrefs.SetInt("CharVideos_" + character.iapPostfix, count);
    }

    /// <summary>
    /// The first locked character that opens for coins and whose tier price the coins cover, or -1.
    /// </summary>
    public int FirstCharOfferIndex {
        get {
            for (var i = 0; i < chars.Length; i++) {
                var c = chars[i];
                if (!CharOpened(c) && (c.opensFor == OpensFor.Coins || c.opensFor == OpensFor.CoinsAndMoney)
                    && CoinPrices[c.priceTier] <= TotalCoins) {
                    return i;
                }
            }
            return -1;
        }
    }

    public bool HasAvailableChar() {
        return FirstCharOfferIndex > -1;
    }

    public void AddCoinsForVideo() {
        TotalCoins += CoinsForVideo;
    }

    /// <summary>
    /// The next value of the remote "FreeLootBoxSequence" while the chests opened are inside it,
    /// then CoinsForVideo. Counts the chest and returns the coins added.
    /// </summary>
    public int AddCoinsForLootboxVideo() {
        var sequence = HM.RSettings.GetIntArray("FreeLootBoxSequence");
        var coins = LootBoxCounter < sequence.Length ? sequence[LootBoxCounter] : CoinsForVideo;
        LootBoxCounter++;
        TotalCoins += coins;
        return coins;
    }

    public bool IsInternetAvailable() {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    private static bool GetBool(string key, bool defaultValue) {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    private static void SetBool(string key, bool value) {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
