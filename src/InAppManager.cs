/*
 * Buys products through AppStore and records what was paid for in the StatePersister found through
 * Toolbox. Each Buy method passes one product id to AppStore.Purchase. A paid answer goes to Grant
 * and then raises OnBought; an unpaid one raises OnPurchaseFailedAction. RestorePurchases grants
 * every restored id except the coins pack. Grant handles the four fixed ids and treats any other
 * id as a character's iapPostfix. Awake must run before any purchase because it registers this
 * object in Toolbox.
 */
using System;
using Billing;
using UnityEngine;

/// <summary>
/// Buys through the app store and grants in StatePersister what was paid for. Survives scene
/// loads and registers itself in Toolbox.
/// </summary>
public class InAppManager : MonoBehaviour {

    public const string kCoinsPack = "coins_pack";
    public const string kRemoveAds = "remove_ads";
    public const string kUnlockAll = "unlock_all";
    public const string kUnlockAllRemoveAds = "unlock_all_remove_ads";

    public int coinsInPack;

    public static event Action OnBought;
    public static event Action OnPurchaseFailedAction;

    /// <summary>
    /// Whether the store has sent its product prices.
    /// </summary>
    public bool InfoRecieved {
        // A null remove-ads price is read as "prices not received yet".
        get { return AppStore.GetPrice(kRemoveAds) != null; }
    }

    void Awake() {
        DontDestroyOnLoad(gameObject);
        Singleton<Toolbox>.Instance.inAppManager = this;
    }

    public void BuyCoins() { Buy(kCoinsPack); }
    public void BuyRemoveAds() { Buy(kRemoveAds); }
    public void BuyUnlockAll() { Buy(kUnlockAll); }
    public void BuyRemoveUnlock() { Buy(kUnlockAllRemoveAds); }

    /// <summary>
    /// A character's product is its iapPostfix.
    /// </summary>
    public void BuyCharByName(string iapPostfix) { Buy(iapPostfix); }

    public string GetPriceForRemoveAds() { return AppStore.GetPrice(kRemoveAds); }
    public string GetPriceForUnlockAll() { return AppStore.GetPrice(kUnlockAll); }
    public string GetPriceForUnlockAllRemoveAds() { return AppStore.GetPrice(kUnlockAllRemoveAds); }
    public string GetPriceForChar(string iapPostfix) { return AppStore.GetPrice(iapPostfix); }

    /// <summary>
    /// Grants every restored purchase but the coins pack, which is used up when bought.
    /// </summary>
    public void RestorePurchases() {
        AppStore.Restore(productIds => {
            var restored = Array.FindAll(productIds, id => id != kCoinsPack);
            foreach (var id in restored) {
                Grant(id);
            }
            // OnBought is raised once for the whole restore, and not at all when nothing but coins
            // packs came back.
            if (restored.Length > 0 && OnBought != null) {
                OnBought();
            }
        });
    }

    private void Buy(string productId) {
        // The id the store hands back is the one granted, not productId.
        AppStore.Purchase(productId, (id, paid) => {
            if (paid) {
                Grant(id);
                if (OnBought != null) OnBought();
            } else if (OnPurchaseFailedAction != null) {
                OnPurchaseFailedAction();
            }
        });
    }

    private void Grant(string productId) {
        var sp = Singleton<Toolbox>.Instance.statePersister;
        switch (productId) {
            case kCoinsPack:
                // Each coins-pack purchase adds coinsInPack again, so buying twice with
                // coinsInPack at 100 adds 200.
                sp.TotalCoins += coinsInPack;
                break;
            case kRemoveAds:
                sp.RemoveAllAdsBought = true;
                break;
            case kUnlockAll:
                sp.UnlockAllHeroesBought = true;
                break;
            // The bundle also sets both single flags, so code that reads only RemoveAllAdsBought
            // or UnlockAllHeroesBought still sees it.
            case kUnlockAllRemoveAds:
                sp.UnlockAllHeroesRemoveAdsBought = true;
                sp.UnlockAllHeroesBought = true;
                sp.RemoveAllAdsBought = true;
                break;
            default:
                // Any id not matched above, even an unknown one, is written as a CharOpened_ key
                // for that postfix.
                sp.OpenCharByIAPPostfix(productId);
                break;
        }
    }
}
