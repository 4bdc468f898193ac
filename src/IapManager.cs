/*
 * Runs in-app purchases through Unity IAP as a persistent singleton and grants the bought content.
 * Awake registers a fixed product catalog, records each product's numeric code in ProductIds and
 * starts UnityPurchasing, whose callbacks land in OnInitialized or OnInitializeFailed. Once the
 * controller is stored, Buy starts a purchase, and the store answers through ProcessPurchase or
 * OnPurchaseFailed. ProcessPurchase optionally checks the receipt locally and then hands the
 * product id to GetPurchaseRevenue, which credits crystals, save flags or offers and reports each
 * grant to ServerApi. AddOffers later extends the catalog with server-defined offers, and
 * SaveBought is a one-shot callback cleared after every outcome.
 */
#define USE_LOGS

using com.playGenesis.VkUnityPlugin.MiniJSON;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IapManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Maps an internal product id to a numeric code. Awake replaces it and AddOffers extends it,
    /// and Dictionary.Add throws on a repeated key.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, int> ProductIds = new System.Collections.Generic.Dictionary<string, int>(7);

    private IStoreController _controller;
    private IAppleExtensions _appleExtensions;
    /// <summary>
    /// Written only by GenerateNewPayload.
    /// </summary>
    private static string _lastPayload;
    /// <summary>
    /// When set, the next AnimateCrystals leaves open panels alone. It is reset after that single
    /// use, so it must be set again before each purchase that needs it.
    /// </summary>
    public bool DoNotCloseAllAfterAnimateCrystals = false;

    public static event Action Initialized;

    /// <summary>
    /// A caller-supplied action for the "save" product. It runs at most once and is cleared after a
    /// save purchase, at the end of every GetPurchaseRevenue and on any failed purchase.
    /// </summary>
    public event Action SaveBought;

    private ConfigurationBuilder builder;

    public static IapManager Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Stays null until OnInitialized runs, so Buy and AddOffers need initialization to have
    /// succeeded first.
    /// </summary>
    public IStoreController Controller
    {
        get
        {
            return _controller;
        }
    }

    /// <summary>
    /// Draws 16 bytes from a cryptographic RNG and base64-encodes them into a 24-character string
    /// with two '=' padding characters. The string is both stored and returned.
    /// </summary>
    public static string GenerateNewPayload()
    {
        var t = new byte[16];
        using (var rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(t);
        }
        _lastPayload = System.Convert.ToBase64String(t);

        print(_lastPayload);
        return _lastPayload;
    }

    /// <summary>
    /// Unity IAP calls this once initialization succeeds. The Apple extension is fetched here
    /// before Initialized listeners run.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _controller = controller;
        _appleExtensions = extensions.GetExtension<IAppleExtensions>();

        FireOnInitialized();
    }

    /// <summary>
    /// Grants crystals. Unless the flag is set, it first closes all panels, then plays the
    /// animation from the screen center, adds the count to stored crystals and saves immediately.
    /// </summary>
    private void AnimateCrystals(int count)
    {
        if (!DoNotCloseAllAfterAnimateCrystals)
            PanelManager.CloseAll();
        ReferencesHolder.Instance.Crystalls.Animate(count, ReferencesHolder.Instance.ScreenCenter, AnimateCrystalls.Type.Crystalls);
        Game.Storage.Crystals += (uint)count;
        Game.Storage.Save();
        DoNotCloseAllAfterAnimateCrystals = false;
    }

    /// <summary>
    /// Chooses the grant by internal product id. For crystal packs, the crystals, server report and
    /// money event run only when the player dismisses the confirmation box, so crystalsCount and
    /// lampsCount are captured by the callbacks. Ids that match no branch still get the sound and
    /// analytics at the end.
    /// </summary>
    private void GetPurchaseRevenue(string id, string transactionID, PurchaseEventArgs e = null)
    {
        uint crystalsCount = 0;
        uint lampsCount = 0;

        if (id == "crystals1")
        {
            var productPrice = 180;
            // The shown amount and the granted amount are both 180.
            crystalsCount = 180;

            MessageBox.Show(MessageBox.ViewType.Tutorial, "Msg/IAP/Title",
                string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Msg/IAP/YouBuyCrystalls"), productPrice),
                null, null, null, (i) =>
                {
                    AnimateCrystals((int) crystalsCount);
                    ServerApi.Purchase(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
                        e.purchasedProduct.metadata, string.Empty, ServerApi.PurchaseStatus.success,
                        PurchaseFailureReason.DuplicateTransaction);
                    EventManager.OnMoneyChanged();
                });
        }
        else if (id == "crystals2")
        {
            var productPrice = 1000;
            var bonusPrice = 200;
            // The message shows 1000 plus a 200 bonus, and the grant is the 1200 total.
            crystalsCount = 1200;

            MessageBox.Show(MessageBox.ViewType.Tutorial, "Msg/IAP/Title",
                string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Msg/IAP/YouBuyCrystallsWithBonus"),
                    productPrice, bonusPrice), null, null, null, (i) =>
                    {
                        AnimateCrystals((int) crystalsCount);
                        ServerApi.Purchase(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
                            e.purchasedProduct.metadata, string.Empty,
                            ServerApi.PurchaseStatus.success, PurchaseFailureReason.DuplicateTransaction);
                        EventManager.OnMoneyChanged();
                    });
        }
        else if (id == "crystals3")
        {
            crystalsCount = 3500;
            lampsCount = 800;

            MessageBox.Show(MessageBox.ViewType.Tutorial, "Msg/IAP/Title",
                string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Msg/IAP/YouBuyCrystallsWithBonus"),
                    crystalsCount, lampsCount), null, null, null, (i) =>
                    {
                        // The message is formatted with 3500 and 800, and the grant is their sum,
                        // 4300.
                        AnimateCrystals((int) (crystalsCount + lampsCount));
                        ServerApi.Purchase(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
                            e.purchasedProduct.metadata, string.Empty,
                            ServerApi.PurchaseStatus.success, PurchaseFailureReason.DuplicateTransaction);
                        EventManager.OnMoneyChanged();
                    });
        }
        else if (id == "pack1")
        {
            var productPrice = 500;
            crystalsCount = 500;
            lampsCount = 0;

            MessageBox.Show(MessageBox.ViewType.Tutorial, "Msg/IAP/Title",
                string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Msg/IAP/YouBuyCrystalls"), productPrice),
                null, null, null, (i) =>
                {
                    AnimateCrystals((int) crystalsCount);
                    ServerApi.Purchase(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
                        e.purchasedProduct.metadata, string.Empty, ServerApi.PurchaseStatus.success,
                        PurchaseFailureReason.DuplicateTransaction);
                    EventManager.OnMoneyChanged();
                });
        }
        else if (id == "pack2")
        {
            var productPrice = 1500;
            var productBonusPrice = 300;
            crystalsCount = 1500;
            lampsCount = 300;

            MessageBox.Show(MessageBox.ViewType.Tutorial, "Msg/IAP/Title",
                string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Msg/IAP/YouBuyCrystallsWithBonus"),
                    productPrice, productBonusPrice), null, null, null, (i) =>
                    {
                        // The grant is 1500 + 300 = 1800, and pack3 below gives 2500 + 500 = 3000.
                        AnimateCrystals((int) (crystalsCount + lampsCount));
                        ServerApi.Purchase(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
                            e.purchasedProduct.metadata, string.Empty,
                            ServerApi.PurchaseStatus.success, PurchaseFailureReason.DuplicateTransaction);
                        EventManager.OnMoneyChanged();
                    });
        }
        else if (id == "pack3")
        {
            var productPrice = 2500;
            var productBonusPrice = 500;
            crystalsCount = 2500;
            lampsCount = 500;

            MessageBox.Show(MessageBox.ViewType.Tutorial, "Msg/IAP/Title",
                string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Msg/IAP/YouBuyCrystallsWithBonus"),
                    productPrice, productBonusPrice), null, null, null, (i) =>
                    {
                        AnimateCrystals((int) (crystalsCount + lampsCount));
                        ServerApi.Purchase(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
                            e.purchasedProduct.metadata, string.Empty,
                            ServerApi.PurchaseStatus.success, PurchaseFailureReason.DuplicateTransaction);
                        EventManager.OnMoneyChanged();
                    });
        }
        else if (id == "save")
        {
            // The flag is persisted with a forced save before any callback runs. A pending
            // SaveBought replaces the generic confirmation message.
            Game.Storage.SaveData.SaveBuildings = true;
            Game.Storage.Save(true);
            EventManager.OnCrystalsChanged();
            if (SaveBought != null)
            {
                SaveBought();
                SaveBought = null; // Clear after call
            }
            else
            {
                MessageBox.Show(MessageBox.ViewType.Tutorial, "Msg/IAP/Title",
                    I2.Loc.LocalizationManager.GetTermTranslation("Msg/IAP/YouBuySave"));
            }

            // Unlike the crystal packs, the save purchase is reported to the server right away
            // rather than after a dialog.
            ServerApi.Purchase(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
                e.purchasedProduct.metadata, string.Empty, ServerApi.PurchaseStatus.success,
                PurchaseFailureReason.DuplicateTransaction);
        }
        else if (id.StartsWith("offer"))
        {
            // Only the first scene manager found is used, checked in the order main game, PvP,
            // then moon base.
            if (Game.Instance != null)
            {
                Game.Instance.OffersView.PerformRevenue();
            }
            else if (PvpManager.Instance != null)
            {
                PvpManager.Instance.OffersView.PerformRevenue();
            }
            else if (MoonBaseManager.Instance != null)
            {
                MoonBaseManager.Instance.OffersView.PerformRevenue();
            }

            ServerApi.Purchase(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
                e.purchasedProduct.metadata, string.Empty,
                ServerApi.PurchaseStatus.success, PurchaseFailureReason.DuplicateTransaction);

            // ServerApi.PurchasingOfferIndex and PurchasingSetIndex must already point at the
            // offer being bought, because they pick the offer and set reported to OffersBuy.
            var offer = ServerApi.Offers[ServerApi.PurchasingOfferIndex];
            ServerApi.OffersBuy(offer.id, offer.sets[ServerApi.PurchasingSetIndex].id, transactionID);
        }

        // These steps run for every product, right after the branch. For crystal packs that means
        // before the player confirms the message.
        SoundManager.PlayAward();
        var p = new Dictionary<string, object>();
        p.Add("purchasedProduct", id);
        AppMetrica.Instance.ReportEvent("Purchase", p);

        SaveBought = null;
    }

    /// <summary>
    /// Unity IAP delivers each purchase here. Returning Complete in both the valid and the rejected
    /// path tells the store the transaction is finished, so it is not delivered again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        PanelManager.WaitPanel(false);
        Logger.Info("Purchase OK: " + e.purchasedProduct.definition.id);
        Logger.Info("Receipt: " + e.purchasedProduct.receipt);

        // The validator checks Google Play and Apple receipts against the embedded key data and
        // the app's bundle identifier.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

        try
        {
            // With DisableLocalPurchaseCheck set, content is granted without any receipt check.
            if (!Game.Storage.Defaults.DisableLocalPurchaseCheck)
            {
                // Validate throws IAPSecurityException for a bad receipt, which jumps to the catch
                // block before anything is granted. On success, the receipts are only logged.
                var result = validator.Validate(e.purchasedProduct.receipt);
                // For informational purposes, we list the receipt(s)
                Logger.Info("Receipt is valid. Contents:");
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    Logger.Info(productReceipt.productID);
                    Logger.Info(productReceipt.purchaseDate);
                    Logger.Info(productReceipt.transactionID);
                }
            }


            // Only IAPSecurityException is caught, so any other exception from validation or
            // granting leaves this method.
            GetPurchaseRevenue(e.purchasedProduct.definition.id, e.purchasedProduct.transactionID, e);
        }
        catch (IAPSecurityException)
        {
            Logger.Info("Invalid receipt, not unlocking content");
            // A rejected receipt is reported as a local_error with SignatureInvalid, and nothing
            // is granted.
            ServerApi.Purchase(e.purchasedProduct.transactionID, e.purchasedProduct.definition.id,
                e.purchasedProduct.metadata, string.Empty,
                ServerApi.PurchaseStatus.local_error, PurchaseFailureReason.SignatureInvalid);
        }

        return PurchaseProcessingResult.Complete;
    }

    private void OnServerValidatePurchase(ServerResponsePurchaseRaw response, string productId, string transactionID)
    {
        GetPurchaseRevenue(productId, transactionID);
    }

    private bool ValidatePayload(string unityIAPReceipt)
    {
        var unityIAPDic = (Dictionary<string, object>)Json.Deserialize(unityIAPReceipt);
        var unityIAPPayload = (string)unityIAPDic["Payload"];
        var jsonDic = (Dictionary<string, object>)Json.Deserialize(unityIAPPayload);
        return true;
    }

    /// <summary>
    /// Clears the pending save callback and hides the wait panel. Every reason except a user
    /// cancellation is sent to the server as a remote_error with the receipt and reason.
    /// </summary>
    public void OnPurchaseFailed(Product item, PurchaseFailureReason reason)
    {
        SaveBought = null;
        PanelManager.WaitPanel(false);
        Logger.Info("Purchase failed: " + item.definition.id);
        Logger.Info(reason.ToString());

        if (reason == PurchaseFailureReason.UserCancelled)
            return;

        ServerApi.Purchase(item.transactionID, item.definition.id, item.metadata, item.receipt, ServerApi.PurchaseStatus.remote_error, reason);
    }

    /// <summary>
    /// After any of these failures Initialized never fires and Controller stays null.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Logger.Info("Billing failed to initialize!");
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Logger.Error("Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Logger.Info("Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Logger.Info("No products available for purchase!");
                break;
        }
    }

    /// <summary>
    /// Keeps a single instance: a later copy destroys its own GameObject before touching the
    /// catalog. The surviving instance persists across scene loads.
    /// </summary>
    public void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        var module = StandardPurchasingModule.Instance();
        module.useMockBillingSystem = true;
        builder = ConfigurationBuilder.Instance(module);

        // Replaces the static map, and the capacity is only a starting size: eleven keys are added
        // below. The codes are 1011–1013 for crystals, 1001–1003 for packs, 2–5 for offers and 6
        // for save.
        ProductIds = new Dictionary<string, int>(7);
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(
            "YOUR_GOOGLE_PLAY_PUBLIC_KEY"
            );


        ProductIds.Add("crystals1", 1011);
        // Each product uses the same store-specific id on Google Play and the App Store, and every
        // product is consumable, so it can be bought repeatedly.
        builder.AddProduct("crystals1", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.shop_2", GooglePlay.Name },
                { "com.lorlato.tapinc.shop_2", AppleAppStore.Name }
            });

        ProductIds.Add("crystals2", 1012);
        builder.AddProduct("crystals2", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.shop_10", GooglePlay.Name },
                { "com.lorlato.tapinc.shop_10", AppleAppStore.Name }
            });

        ProductIds.Add("crystals3", 1013);
        builder.AddProduct("crystals3", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.shop_50", GooglePlay.Name },
                { "com.lorlato.tapinc.shop_50", AppleAppStore.Name }
            });

        ProductIds.Add("pack1", 1001);
        builder.AddProduct("pack1", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.shop_5", GooglePlay.Name },
                { "com.lorlato.tapinc.shop_5", AppleAppStore.Name }
            });

        ProductIds.Add("pack2", 1002);
        builder.AddProduct("pack2", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.shop_15", GooglePlay.Name },
                { "com.lorlato.tapinc.shop_15", AppleAppStore.Name }
            });

        ProductIds.Add("pack3", 1003);
        builder.AddProduct("pack3", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.shop_30", GooglePlay.Name },
                { "com.lorlato.tapinc.shop_30", AppleAppStore.Name }
            });

        ProductIds.Add("offer2", 2);
        builder.AddProduct("offer2", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.offer_2", GooglePlay.Name },
                { "com.lorlato.tapinc.offer_2", AppleAppStore.Name }
            });

        ProductIds.Add("offer3", 3);
        builder.AddProduct("offer3", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.offer_3", GooglePlay.Name },
                { "com.lorlato.tapinc.offer_3", AppleAppStore.Name }
            });

        ProductIds.Add("offer4", 4);
        builder.AddProduct("offer4", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.offer_4", GooglePlay.Name },
                { "com.lorlato.tapinc.offer_4", AppleAppStore.Name }
            });

        ProductIds.Add("offer5", 5);
        builder.AddProduct("offer5", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.offer_5", GooglePlay.Name },
                { "com.lorlato.tapinc.offer_5", AppleAppStore.Name }
            });

        ProductIds.Add("save", 6);
        builder.AddProduct("save", ProductType.Consumable, new IDs(){
                { "com.lorlato.tapinc.save", GooglePlay.Name },
                { "com.lorlato.tapinc.save", AppleAppStore.Name }
            });

        InitUI(builder.products);
        // Initialization is asynchronous. Its result arrives later at OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Registers server offers that are paid with real money and not yet known to the controller.
    /// Each offer becomes an internal id "offer" + product_id with a matching store suffix; for
    /// example, product_id 7 gives "offer7" and "..._7". It needs Controller to be set, and it
    /// returns early when the server sent no offers or nothing new.
    /// </summary>
    public void AddOffers()
    {
        if (ServerApi.Offers != null && ServerApi.Offers.Count > 0)
        {
            var offersSKU = new HashSet<ProductDefinition>();

            for (int offerIndex = 0; offerIndex < ServerApi.Offers.Count; offerIndex++)
            {
                if (ServerApi.Offers[offerIndex].payment_type != ServerResponseOffers.PaymentType.money)
                {
                    continue;
                }

                var offerKey = ServerApi.Offers[offerIndex].product_id;

                Product existingProduct = null;
                // This is a linear search of the loaded products by internal id, so offers already
                // registered, such as offer2 to offer5 from Awake, are skipped.
                for (int k = 0; k < _controller.products.all.Length; k++)
                {
                    if (_controller.products.all[k].definition.id != ("offer" + offerKey))
                        continue;
                    existingProduct = _controller.products.all[k];
                    break;
                }

                if (existingProduct == null)
                {
                    offersSKU.Add(new ProductDefinition("offer" + offerKey, "com.lorlato.tapinc.offer_" + offerKey, ProductType.Consumable));
                    // Adds the key to ProductIds before the fetch result is known, so the map
                    // holds the key even if the fetch later fails.
                    ProductIds.Add("offer" + offerKey, offerKey);
                }
            }

            if (offersSKU.Count == 0)
            {
                print("No products need to fetch");
                return;
            }

            // On success, the callback only logs every loaded product with its store id, title and
            // localized price. On failure, it logs the reason.
            _controller.FetchAdditionalProducts(offersSKU, () => {
                print("AdditionalProducts: SUCCESS");
                for (int i = 0; i < _controller.products.all.Length; i++)
                {
                    var product = _controller.products.all[i];
                    print(string.Format("PRODUCT: {0} - {1} - {2} - {3}", product.definition.id, product.definition.storeSpecificId, product.metadata.localizedTitle, product.metadata.localizedPriceString));
                }
            }, (InitializationFailureReason reason) =>
            {
                print("AdditionalProducts: FAIL: " + reason);
            });
        }
    }

    private void OnTransactionsRestored(bool success)
    {
        Logger.Info("Transactions restored.");
    }

    private void OnDeferred(Product item)
    {
        Logger.Info("Purchase deferred: " + item.definition.id);
    }

    /// <summary>
    /// Receives the configured product definitions before initialization and has no effect.
    /// </summary>
    private void InitUI(HashSet<ProductDefinition> items)
    {

    }

    /// <summary>
    /// Takes an internal id such as "pack1" rather than a store id. The outcome arrives later at
    /// ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    public void Buy(string id)
    {
        _controller.InitiatePurchase(id);
    }

    protected virtual void FireOnInitialized()
    {
        // Copies the static event to a local variable before the null check, so a listener removed
        // in between cannot cause a call on null.
        Action handler = Initialized;
        if (handler != null) handler();
    }
}
