/*
 * Abstract base for payment backends. Subclasses implement Init, Shutdown and PurchaseProduct,
 * fill Catalog with Product entries, and call TriggerCatalogRefreshed so subscribers can re-read
 * the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class PaymentService
{
	public class Product
	{
        /// <summary>
        /// Leaves every property null, since the setters are private and only the other constructor
        /// assigns them.
        /// </summary>
        public Product() {}
		public Product( string productId, string type, string name, string desc, string price, string refPrice, Dictionary<string, string> clientData )
		{
			ProductId = productId;
			Type = type;
			Name = name;
			Description = desc;
			Price = price;
			ReferencePrice = refPrice;
			ClientData = clientData;
		}

		public string ProductId { get; private set; }
		public string Type { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public string Price { get; private set; }
		public string ReferencePrice { get; private set; }
		public Dictionary<string, string> ClientData { get; private set; }
	}
		
	public PaymentService()
	{
		Catalog = new List<Product>();
	}
	
	public List<Product> Catalog { get; protected set; }

	public event Action CatalogRefreshed;

	protected void TriggerCatalogRefreshed()
	{
        // The delegate is copied before the null check, so a handler removed between check and
        // call cannot null it. With no subscribers nothing runs.
        var handler = CatalogRefreshed;
        if (handler != null)
        {
            handler();
        }
	}

	public abstract void Init();

	public abstract void Shutdown();

	// PURCHASING

	public abstract bool PurchaseProduct( string id );
}
