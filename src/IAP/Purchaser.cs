/*
 * Connects the game to the Unity IAP store and sells one non-consumable product per character and
 * per accessory. Start calls InitializePurchasing when no store controller exists yet. The product
 * IDs it registers are lowercased character names and "hat" plus an accessory index.
 * UnityPurchasing then calls back into OnInitialized, which stores the controller and extensions
 * in static fields that the static price and buy helpers depend on. When the store reports a
 * purchase, ProcessPurchase rebuilds the same IDs to decide which character or hat to unlock, so
 * the naming scheme must stay identical in both places.
 */
using UnityEngine;

using System;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace IAP
{
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        public static Purchaser main;

        /// <summary>
        /// Static and null until OnInitialized runs, so every instance shares one store connection,
        /// and IsInitialized gates every other call on it.
        /// </summary>
        private static IStoreController m_StoreController; 
		private static IExtensionProvider m_StoreExtensionProvider; 

		private static System.Action<bool> po; 


        void Start()
        {
            if (m_StoreController == null)
            {
                InitializePurchasing();
            }
        }

        /// <summary>
        /// Maps a name to its store ID by lowercasing it, so "Knight" becomes "knight"; callers
        /// also lowercase first, which changes nothing.
        /// </summary>
        private static string GetProductID(string itemName)
        {
            return itemName.ToLower();
        }

        public void InitializePurchasing() 
		{
			if (IsInitialized())
			{
				return;
			}

			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			
			// One product per character, keyed by the character's name; ProcessPurchase relies on
			// the list order to turn a matched ID back into the index i.
			foreach(UIManager.CharData c in UIManager.main.playerChars)
			{
				string productID = GetProductID(c.Name.ToLower());

				builder.AddProduct(productID, ProductType.NonConsumable);
			}
			// Starts at 1, so accessory 0 gets no product; with four accessories the store knows
			// hat1, hat2 and hat3.
			for (int i = 1; i < UIManager.main.accessories.Count; i++)
				builder.AddProduct("hat" + i, ProductType.NonConsumable);


			// Asynchronous: the outcome arrives later through OnInitialized or OnInitializeFailed,
			// and until then the price and buy helpers do nothing.
			UnityPurchasing.Initialize (this, builder);
		}

		private static bool IsInitialized()
		{
			return m_StoreController != null && m_StoreExtensionProvider != null;
		}


		/// <summary>
		/// Joins the currency code and the localized price, so "USD" and "$0.99" give "USD $0.99".
		/// Returns an empty string before initialization or for an unknown ID.
		/// </summary>
		public static string GetProductPrice(string productId)
		{
			if (IsInitialized())
			{
				string productID = GetProductID(productId.ToLower());

				Product product = m_StoreController.products.WithID(productID);
				if (product != null)
				{
					return product.metadata.isoCurrencyCode + " " + product.metadata.localizedPriceString;
				}
			}
			return String.Empty;
		}

        /// <summary>
        /// Only starts the purchase; the result comes back later through ProcessPurchase or
        /// OnPurchaseFailed.
        /// </summary>
        public static void BuyProductID(string productId) 
		{
			if (IsInitialized())
			{
				string productID = GetProductID(productId.ToLower());

				Product product = m_StoreController.products.WithID(productID);

				if (product != null && product.availableToPurchase) {
					Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

					m_StoreController.InitiatePurchase(product);

				} 
				else 
				{
					Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				}

			}
			else
			{
				Debug.Log("BuyProductID FAIL. Not initialized.");
			}
		}

		public void RestorePurchases()
		{
			if (!IsInitialized()) 
			{
				Debug.Log ("RestorePurchases FAIL. Not initialized.");
				return;
			}

			// Restoring goes through the Apple extension, so it runs only on iOS and macOS
			// players.
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) {
				Debug.Log ("RestorePurchases started ...");

				var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();
				// The callback only reports whether the restore ran; restored products are
				// delivered one by one through ProcessPurchase.
				apple.RestoreTransactions ((result) => {
					Debug.Log ("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				});
			} else {
				Debug.Log ("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			}
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			Logger.Log ("IAP Initialized: PASS");

			m_StoreController = controller;
			m_StoreExtensionProvider = extensions;
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Logger.Log("OnInitializeFailed InitializationFailureReason:" + error);
		}

		private bool CheckPurchaseValid(PurchaseEventArgs e)
		{
			bool validPurchase = true;

            return validPurchase;
        }

        /// <summary>
        /// Compares the purchased ID ordinally against the same IDs that InitializePurchasing
        /// registered, checking characters first and then hats. A match unlocks that index and
        /// returns Complete. Anything unmatched returns Pending, which leaves the transaction open
        /// so the store delivers it again.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            Logger.Log("ProcessPurchase: " + args.purchasedProduct.definition.id);

            if (!CheckPurchaseValid(args)) {
				return PurchaseProcessingResult.Pending;
			}

			for(int i = 0; i < UIManager.main.playerChars.Count; ++i)
			{
				var data = UIManager.main.playerChars[i];
				string productID = GetProductID(data.Name.ToLower());

				if (String.Equals(args.purchasedProduct.definition.id, productID, StringComparison.Ordinal)) 
				{
					Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
					
					CharacterSelection.UnlockCharacter(i);
					CharacterSelection.ShowUnlockFX(i);
					
					// Return a flag indicating whether this product has completely been received, or if the application needs 
					// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
					// saving purchased products to the cloud, and when that save is delayed. 
					return PurchaseProcessingResult.Complete;
				}
			}
			// Mirrors the accessory loop in InitializePurchasing, starting at 1, so "hat3" unlocks
			// hat index 3.
			for (int i = 1; i < UIManager.main.accessories.Count; ++i)
			{
				if (String.Equals(args.purchasedProduct.definition.id, "hat" + i, StringComparison.Ordinal))
				{
					CharacterSelection.UnlockHat(i);
					return PurchaseProcessingResult.Complete;
				}
			}

			return PurchaseProcessingResult.Pending;

		}

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) 
		{
			// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
			// this reason with the user to guide their troubleshooting actions.
			Logger.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		}
    }
}
