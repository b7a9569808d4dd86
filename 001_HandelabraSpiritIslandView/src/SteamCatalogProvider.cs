/*
 * Supplies Unity IAP with product definitions built from the default product catalog, using a
 * dictionary that maps catalog product IDs to Steam IDs. Only mapped products are returned;
 * unmapped ones are logged as errors and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class SteamCatalogProvider : ICatalogProvider
{
	private Dictionary<string, string> _steamIDs;
	public SteamCatalogProvider( Dictionary<string, string> steamIDs )
	{
		UnityEngine.Debug.Log( "SteamCatalogProvider constructor" );
		_steamIDs = steamIDs;
	}

	public void FetchProducts( Action<HashSet<ProductDefinition>> callback )
	{
		UnityEngine.Debug.Log( "SteamCatalogProvider.FetchProducts" );

		HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();

		foreach ( var item in ProductCatalog.LoadDefaultCatalog().allProducts ) {
			if ( this._steamIDs.ContainsKey( item.id ) ) {
				UnityEngine.Debug.LogFormat( "Found steam ID for {0}: {1}", item.id, this._steamIDs[item.id] );
				IEnumerable<PayoutDefinition> definitions = item.Payouts.Select( p => new PayoutDefinition( p.typeString, p.subtype, p.quantity, p.data ) );
				// The Steam ID becomes the store-specific ID, the product is marked enabled, and
				// the catalog item's payouts are copied over.
				var productDef = new ProductDefinition( item.id, this._steamIDs[item.id], item.type, true, definitions );
				products.Add( productDef );
			} else {
				UnityEngine.Debug.LogError( "Steam ID dictionary does not contain " + item.id );
			}
		}

		// The callback runs synchronously and once, even if no product matched.
		callback( products );
	}
}
