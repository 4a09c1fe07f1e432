// Stand-in for the SDK's billing (the base of ServicePayment): the store's products, purchases that
// are never paid unless a test's own call pays the next one, and the signed-in account's wallet.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ralriro
{
	public class Payment : IDisposable
	{
		public enum ErrorStatus { Success, NotInitialized, NotPaid, NotInWallet }

		internal const string DefaultProvider = "iOSStore";
		static readonly string[] s_providers = { DefaultProvider, "Simulator" };
		static readonly List<Product> s_store = new List<Product>();
		static bool s_payNextPurchase;
		static int s_lastReceipt;

		IntPtr m_cPtr;
		string m_provider;
		bool m_initialized;

		/// <summary>A reset engine starts with an empty store: the start adds the products again.</summary>
		static Payment()
		{
			Engine.OnReset += () =>
			{
				s_payNextPurchase = false;
				s_store.Clear();
			};
		}

		internal Payment(IntPtr cPtr, bool cMemoryOwn) { m_cPtr = cPtr; }

		internal static ServicePayment Create(string provider)
		{
			ServicePayment payment = new ServicePayment(RCSSDKPINVOKE.new_ServicePayment(), true);
			((Payment)payment).m_provider = provider;
			return payment;
		}

		/// <summary>
		/// A product as the publisher set it up in the store (the start adds the game's products from
		/// its config); a product added again replaces the earlier one.
		/// </summary>
		public static void StandInAddStoreProduct(string productId, string name, string price, double referencePrice, StringDict clientData)
		{
			s_store.RemoveAll(p => p.m_id == productId);
			s_store.Add(new Product(productId, name, price, referencePrice, clientData ?? new StringDict()));
		}

		/// <summary>A test's own call: the next purchase (of any product, on any provider) is paid.</summary>
		public static void StandInPayNextPurchase() { s_payNextPurchase = true; }

		public static StringList GetProviders()
		{
			StringList providers = new StringList();
			providers.AddRange(s_providers);
			return providers;
		}

		public virtual void Dispose() { m_cPtr = IntPtr.Zero; }

		public ErrorStatus Initialize(ServicePayment.SuccessCallback success, ServicePayment.ErrorCallback error, ServicePayment.ProgressCallback progress)
		{
			SdkQueue.Post(() =>
			{
				m_initialized = true;
				success(m_provider);
			});
			return ErrorStatus.Success;
		}

		public bool IsInitialized() { return m_initialized; }
		public string GetProviderName() { return m_provider; }

		/// <summary>The store's products once initialized; empty before.</summary>
		public CatalogProducts GetCatalog()
		{
			CatalogProducts catalog = new CatalogProducts();
			if (m_initialized) catalog.AddRange(s_store);
			return catalog;
		}

		public ErrorStatus PurchaseProduct(Product product, ServicePayment.PurchaseSuccessCallback success, ServicePayment.PurchaseErrorCallback error)
		{
			return PurchaseProduct(product, success, error, null);
		}

		/// <summary>
		/// Ends in the error callback with NotPaid, unless StandInPayNextPurchase was called: then the
		/// purchase succeeds and leaves a consumable voucher in the signed-in account's wallet.
		/// </summary>
		public ErrorStatus PurchaseProduct(Product product, ServicePayment.PurchaseSuccessCallback success, ServicePayment.PurchaseErrorCallback error, ServicePayment.ProgressCallback progress)
		{
			if (!m_initialized) return ErrorStatus.NotInitialized;
			bool paid = s_payNextPurchase;
			s_payNextPurchase = false;
			string accountId = global::Hatch.ServiceIdentity.AccountId;
			SdkQueue.Post(() =>
			{
				if (progress != null) progress(new Info(product.m_id, string.Empty, Info.PurchaseStatus.PurchaseInProgress));
				if (!paid)
				{
					error((int)ErrorStatus.NotPaid, new Info(product.m_id, string.Empty, Info.PurchaseStatus.PurchaseNotPaid));
					return;
				}
				string receipt = "receipt-" + ++s_lastReceipt;
				StandInAccounts.AddVoucher(accountId, new StandInAccounts.Voucher { VoucherId = receipt, ProductId = product.m_id, Consumable = true });
				success(new Info(product.m_id, receipt, Info.PurchaseStatus.PurchaseSucceeded));
			});
			return ErrorStatus.Success;
		}

		/// <summary>Every stand-in product is consumable, so there is nothing to restore.</summary>
		public ErrorStatus RestorePurchases(ServicePayment.SuccessCallback success, ServicePayment.ErrorCallback error, ServicePayment.ProgressCallback progress)
		{
			SdkQueue.Post(() => success(m_provider));
			return ErrorStatus.Success;
		}

		public WalletVouchers GetVouchers()
		{
			WalletVouchers vouchers = new WalletVouchers();
			foreach (StandInAccounts.Voucher v in StandInAccounts.GetVouchers(global::Hatch.ServiceIdentity.AccountId))
			{
				vouchers.Add(new Voucher(v.VoucherId, v.Consumable));
			}
			return vouchers;
		}

		public ErrorStatus FetchWallet(ServicePayment.SuccessCallback success, ServicePayment.ErrorCallback error)
		{
			SdkQueue.Post(() => success(m_provider));
			return ErrorStatus.Success;
		}

		public ErrorStatus ConsumeVoucher(Voucher voucher, ServicePayment.ConsumeSuccessCallback success, ServicePayment.ConsumeErrorCallback error)
		{
			string accountId = global::Hatch.ServiceIdentity.AccountId;
			SdkQueue.Post(() =>
			{
				if (voucher.m_consumable && StandInAccounts.ConsumeVoucher(accountId, voucher.m_id)) success(voucher.m_id);
				else error((int)ErrorStatus.NotInWallet, voucher.m_id);
			});
			return ErrorStatus.Success;
		}

		public class Info
		{
			public enum PurchaseStatus { PurchaseInProgress, PurchasePending, PurchaseSucceeded, PurchaseNotPaid }

			readonly string m_productId;
			readonly string m_receiptId;
			readonly PurchaseStatus m_status;

			/// <summary>The wrapper of a native purchase; the stand-in makes its purchases in managed code instead.</summary>
			internal Info(IntPtr cPtr, bool cMemoryOwn) { }

			internal Info(string productId, string receiptId, PurchaseStatus status)
			{
				m_productId = productId;
				m_receiptId = receiptId;
				m_status = status;
			}

			public string GetProductId() { return m_productId; }
			public string GetReceiptId() { return m_receiptId; }
			public PurchaseStatus GetStatus() { return m_status; }
		}

		public class Product
		{
			public enum ProductType { Unknown, Consumable, NonConsumable, Subscription }

			internal readonly string m_id;
			readonly string m_name;
			readonly string m_price;
			readonly double m_referencePrice;
			readonly StringDict m_clientData;

			internal Product(string id, string name, string price, double referencePrice, StringDict clientData)
			{
				m_id = id;
				m_name = name;
				m_price = price;
				m_referencePrice = referencePrice;
				m_clientData = clientData;
			}

			public string GetId() { return m_id; }
			public string GetName() { return m_name; }
			public string GetDescription() { return m_name; }
			public string GetPrice() { return m_price; }
			public double GetReferencePrice() { return m_referencePrice; }
			public ProductType GetProductType() { return ProductType.Consumable; }

			public StringDict GetClientData()
			{
				StringDict copy = new StringDict();
				foreach (KeyValuePair<string, string> pair in m_clientData) copy.Add(pair.Key, pair.Value);
				return copy;
			}
		}

		public class Voucher
		{
			internal readonly string m_id;
			internal readonly bool m_consumable;

			internal Voucher(string id, bool consumable)
			{
				m_id = id;
				m_consumable = consumable;
			}

			public bool IsConsumable() { return m_consumable; }
		}
	}
}
