// Stand-in for the Unity packages and plugins that the scripts call, none of them rebuilt:
// Unity Analytics (events are logged), Unity Ads (plain stand-in: Show completes at once),
// Unity IAP (plain billing stand-in: every purchase answers unpaid unless a test marked the
// product paid; nothing is owned by default), Google Play Games and UnityEngine.Social (plain
// sign-in stand-in: never signed in). GoogleMobileAds and CUDLR are not here: the scripts use
// nothing from them (their using lines are deleted, see GAPS.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Host;

// Unity Analytics: a plain stand-in. Events are logged to the console and recorded in
// Host.Records.AnalyticsEvents; nothing is sent anywhere.
namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, null);

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            Records.AnalyticsEvent(customEventName, data);
            var text = new StringBuilder("Analytics event: ").Append(customEventName);
            if (data.Count > 0) text.Append(" {").Append(string.Join(", ", data.Select(p => p.Key + ": " + p.Value))).Append('}');
            Debug.Log(text.ToString());
            return AnalyticsResult.Ok;
        }
    }
}

// Unity Ads: a plain stand-in. Supported; Initialize makes it initialized and every placement
// ready; Show completes at once: Finished when initialized (recorded in Host.Records.AdsShown),
// Failed before Initialize.
namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed = 0, Finished = 2 }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static Advertisement() => Engine.Resetting += () => isInitialized = false;

        public static bool isSupported => true;
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
            Debug.Log("Advertisement initialized (stand-in, no ads are fetched)");
        }

        public static bool IsReady(string placementId) => isInitialized;
        public static void Show(string placementId) => Show(placementId, null);
        public static void Show(string placementId, ShowOptions showOptions)
        {
            var placement = placementId ?? "defaultZone";
            var result = isInitialized ? ShowResult.Finished : ShowResult.Failed;
            if (result == ShowResult.Finished) Records.AdShown(placement);
            Debug.Log("Advertisement.Show(" + placement + "): " + result + " (stand-in)");
            showOptions?.resultCallback?.Invoke(result);
        }
    }
}

// Unity IAP: a plain billing stand-in. Initialization completes at once with OnInitialized.
// Nothing is owned by default and nothing has a receipt. Every InitiatePurchase answers
// OnPurchaseFailed (PaymentDeclined: unpaid) unless a test has called
// StandardPurchasingModule.MarkPaid for that product; then the purchase goes through
// ProcessPurchase and the product has a receipt (a bought non-consumable keeps it when the
// store is initialized again, until Engine.Reset).
namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { ExistingPurchasePending = 1, ProductUnavailable = 2, PaymentDeclined = 5 }
    public enum InitializationFailureReason { }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; } = "$0.99";
    }

    public class Product
    {
        internal Product(ProductDefinition definition, bool available) { this.definition = definition; availableToPurchase = available; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products) => all = products;
        public Product[] all { get; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) => this.purchasedProduct = purchasedProduct;
        public Product purchasedProduct { get; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    // RestoreTransactions answers true at once; nothing is delivered again.
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        internal static readonly HashSet<string> paid = new HashSet<string>();
        internal static readonly HashSet<string> owned = new HashSet<string>();

        static StandardPurchasingModule() => Engine.Resetting += () => { paid.Clear(); owned.Clear(); };

        public static StandardPurchasingModule Instance() => instance;

        // FOR TESTS ONLY (not Unity API; no game code may call it): the store will take payment
        // for this product, so its next purchases go through ProcessPurchase with a receipt.
        // Cleared by Engine.Reset.
        public static void MarkPaid(string productId) => paid.Add(productId);
    }

    public class ConfigurationBuilder
    {
        private ConfigurationBuilder() { }
        public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (products.All(p => p.id != id)) products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Completes at once: listener.OnInitialized with the configured products.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.products.Select(d => new Product(d, true)).ToArray();
            foreach (var p in products)
                if (StandardPurchasingModule.owned.Contains(p.definition.id)) Store.GiveReceipt(p);
            listener.OnInitialized(new Store(listener, new ProductCollection(products)), new Extensions());
        }
    }

    internal sealed class Store : IStoreController
    {
        private readonly IStoreListener listener;
        private readonly HashSet<Product> pending = new HashSet<Product>();

        internal Store(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(string productId)
        {
            var product = products.WithID(productId);
            if (product == null)
            {
                Debug.Log("Purchasing: unknown product " + productId);
                listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable), false), PurchaseFailureReason.ProductUnavailable);
                return;
            }
            InitiatePurchase(product);
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null) return;
            if (pending.Count > 0)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                return;
            }
            if (!StandardPurchasingModule.paid.Contains(product.definition.id))
            {
                Debug.Log("Purchasing: " + product.definition.id + " was not paid (billing stand-in)");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            GiveReceipt(product);
            if (product.definition.type != ProductType.Consumable) StandardPurchasingModule.owned.Add(product.definition.id);
            Debug.Log("Purchasing: " + product.definition.id + " was paid (marked by a test)");
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) pending.Add(product);
        }

        internal static void GiveReceipt(Product product)
        {
            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"paid:" + product.definition.id + "\"}";
        }
    }

    internal sealed class Extensions : IExtensionProvider, IAppleExtensions
    {
        public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default(T);
        public void RestoreTransactions(Action<bool> callback) => callback?.Invoke(true);
    }
}

// UnityEngine.SocialPlatforms and UnityEngine.Social: a plain sign-in stand-in. Nobody is ever
// signed in: Authenticate answers false at once, reports answer false, the UIs show nothing.
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // A local user that never signs in.
    internal sealed class SignedOutUser : ILocalUser
    {
        private readonly string platform;
        internal SignedOutUser(string platform) => this.platform = platform;
        public bool authenticated => false;

        public void Authenticate(Action<bool> callback)
        {
            Debug.Log(platform + ": sign-in is not available (stand-in), not signed in");
            callback?.Invoke(false);
        }
    }

    // Unity's default social platform, with nobody signed in.
    internal class SignedOutPlatform : ISocialPlatform
    {
        internal SignedOutPlatform(string name) => localUser = new SignedOutUser(name);
        public ILocalUser localUser { get; }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        private static ISocialPlatform active;
        static Social() => Engine.Resetting += () => active = null;
        public static ISocialPlatform Active { get => active ?? (active = new SignedOutPlatform("Social")); set => active = value; }
        public static ILocalUser localUser => Active.localUser;
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}

// Google Play Games plugin: a plain sign-in stand-in on the same terms (never signed in).
namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;
    using UnityEngine;
    using UnityEngine.SocialPlatforms;

    public sealed class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;
        private readonly ISocialPlatform signedOut = new SignedOutPlatform("Google Play Games");
        static PlayGamesPlatform() => Engine.Resetting += () => instance = null;
        private PlayGamesPlatform() { }
        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => instance = new PlayGamesPlatform();

        // Makes Google Play Games the Social platform.
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => signedOut.localUser;
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback) => callback?.Invoke(false);
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder { public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration(); }
    }
}
