/*
 * Represents a price paid in consumable game items, kept as a map from item name to count. Prices
 * are built by Parse or AddConsumable and combined through the operators, which work on a copy so
 * their operands stay unchanged. CanBeSpent, Spend, GetCostForItem and DisplayedPrice work on the
 * copy that ApplyPromo returns. Spend deducts each count from the owned item and then reports
 * SUCCESS through PurchaseCompleted.
 */
using System;
using System.Collections.Generic;

namespace Valbezo
{
	public class VirtualPrice : Price
	{
		/// <summary>
		/// AddConsumable stores only counts of 1 or more, but scaling can leave zero counts in the
		/// map.
		/// </summary>
		private Dictionary<string, int> _itemsCountByName = new Dictionary<string, int>();
		
		public VirtualPrice (string entryName) : base(entryName) {	}
		
		
		//copy ctor
		private VirtualPrice(VirtualPrice copy) : base(copy._entryName){ 
			// The dictionary is copied, so changes to the new price never reach the source price.
			_itemsCountByName = new Dictionary<string, int>(copy._itemsCountByName);
		}
		
		public bool AddConsumable(string consumableName, int count){
			GameItem consumable = Shop.Instance.GetGameItem( consumableName );
			if(consumable == null){
				ValbezoDebug.LogError("[Shop] VirtualPrice.AddConsumable: unknown item '"+consumableName+"' in the price of '"+_entryName+"'");
				return false;
			}
			// Rejects counts below 1 and non-consumable items.
			if(count < 1 || consumable.Consumable == false){
				return false;
			}
			// Adding the same item twice sums the counts, so adding 2 and then 3 gives 5.
			if(_itemsCountByName.ContainsKey(consumableName)){
				_itemsCountByName[consumableName] += count;
			}
			else {
				_itemsCountByName.Add(consumableName, count);
			}
			return true;
		}
		
		public int GetCountForConsumable(string consumableName){
			if(_itemsCountByName.ContainsKey(consumableName)){
				return _itemsCountByName[consumableName];
			}
			// An item absent from the price counts as 0, which lets the operators subtract and add
			// by key.
			return 0;
		}
		
		//need to copy in tmp array cause cannot modify collection during iteration.
		private string[] KeysAsArray(){
			Dictionary<string, int>.KeyCollection keyCol = _itemsCountByName.Keys;
			string[] res = new string[ keyCol.Count ];
			int i = 0;
			foreach(string key in keyCol){
				res[i++] = key;
			}
			return res;
		}
		
		/// <summary>
		/// Keys found only in vp are copied with their count; for example {gold:5} + {gold:2,
		/// gem:1} gives {gold:7, gem:1}.
		/// </summary>
		private void AddVirtualPrice(VirtualPrice vp){
			//modify existing items with value of v2
			foreach(string key in KeysAsArray()){
				_itemsCountByName[key] += vp.GetCountForConsumable(key);
			}
			//add on non common keys
			foreach(KeyValuePair<string, int> val in vp._itemsCountByName){
				if(!_itemsCountByName.ContainsKey(val.Key)){
					_itemsCountByName.Add(val.Key, val.Value);
				}
			}
		}
		
		/// <summary>
		/// Only this price's keys are visited, so items found only in vp are ignored, and results
		/// at or below 0 are dropped; for example {gold:5, gem:1} - {gold:2, gem:3} gives {gold:3}.
		/// </summary>
		private void SubstractVirtualPrice(VirtualPrice vp){
			foreach(string key in KeysAsArray()){
				_itemsCountByName[key] -= vp.GetCountForConsumable(key);
				if(_itemsCountByName[key] <= 0){
					_itemsCountByName.Remove(key);
				}
			}
		}
		
		private void MultiplyByScalar(float scalar){
			foreach(string key in KeysAsArray()){
				float scaledValue = _itemsCountByName[key] * scalar;
				// Math.Round rounds midpoints to even, so 5 * 0.5 = 2.5 becomes 2 and 0.4 becomes
				// 0, which stays in the map.
				int rounded = (int)Math.Round(scaledValue);
				_itemsCountByName[key] = rounded;
			}	
		}

		public override bool Spend(PricePromo promo)
		{
			if(CanBeSpent( promo ) == false)
			{
				// PurchaseCompleted is invoked directly here, so it needs a listener before Spend
				// is called.
				PurchaseCompleted(this._entryName, Shop.EPurchaseResult.FAILED);
				return false;
			}

			// The same promo is applied again, so the deducted counts are the ones CanBeSpent
			// checked.
			VirtualPrice prc = ApplyPromo(promo);
			foreach(KeyValuePair<string, int> pair in prc._itemsCountByName){
				GameItem item = Shop.Instance.GetGameItem( pair.Key );
				item.SetOwnedCount( item.OwnedCount - pair.Value);
			}
			
			PurchaseCompleted(this._entryName, Shop.EPurchaseResult.SUCCESS);

			return true;
		}

		public override bool CanBeSpent(PricePromo promo)
		{
			return CanBeSpent(promo, 1);
		}

		public bool CanBeSpent(PricePromo promo, int quantity)
		{
			VirtualPrice prc = ApplyPromo( promo );
			foreach(KeyValuePair<string, int> pair in prc._itemsCountByName){
				GameItem item = Shop.Instance.GetGameItem( pair.Key );
				// Each count is multiplied by quantity, so 3 gold for 4 units needs 12 owned;
				// items unknown to the shop are skipped.
				if(item != null && item.OwnedCount < pair.Value * quantity){
					return false;
				}
			}
			return true;
		}
		
		/*
		 * item1=price,item2=price,item3=price
		 */
		[Obsolete("Use GetCostForItem instead")]
		public Dictionary<string, int> GetPriceDescription(PricePromo promo){
			return ApplyPromo(promo)._itemsCountByName;
		}
		
		public int GetCostForItem(string item, PricePromo promo){
			int price = 0;
			// An item missing from the price logs an error and costs 0.
			Dictionary<string, int> dico = ApplyPromo(promo)._itemsCountByName;
			if(dico.ContainsKey(item)){
				price = dico[item];
			}
			else {
				ValbezoDebug.LogError("[Shop] VirtualPrice.GetCostForItem: unknown item '"+item+"' for shop entry '"+_entryName+"'");
			}
			return price;
		}
		
		private VirtualPrice ApplyPromo(PricePromo promo){
			// Starts from a copy; an active promo replaces it with whatever the promo's ApplyPromo
			// returns for this price.
			VirtualPrice p = new VirtualPrice( this );
			if(promo != null && promo.Activated){
				p = promo.ApplyPromo( this );
			}
			return p;
		}

		public override string ToString ()
		{
			string str = string.Empty;
			str += "[" + _entryName + ": "; 
			foreach(KeyValuePair<string, int> pair in _itemsCountByName){
				str += "{" + pair.Key + ":" + pair.Value + "}";	
			}
			str += "]";
			return str;
		}
		
		public override string DisplayedPrice(PricePromo promo)
		{
			VirtualPrice priceWPromo = ApplyPromo( promo );
			
			string dispPrice = string.Empty;
			foreach(KeyValuePair<string, int> pair in priceWPromo._itemsCountByName){
				// Counts are joined in dictionary order without separators, so {gold:3, gem:20}
				// shows as "320", and an empty price shows "0".
				dispPrice += pair.Value;
			}
			
			if (string.IsNullOrEmpty(dispPrice))
				dispPrice = "0";
			
			return dispPrice ;
		}
		
		//supported formats:
		//1 * money
		//2 * item1 + 3 * item2 + ..
		//x * item-n
		public static VirtualPrice Parse(string unParsedString, string entryName){
			VirtualPrice vp = new VirtualPrice(entryName);
			
			char separator = ',';
			char countSeparator = ':';
			// "2:gold,3:gem" adds 2 gold and 3 gem, a lone "5:gem" adds 5 gem, and a bare "10"
			// adds 10 of the money item from GetMoneyName(0); a count that is not a number makes
			// int.Parse throw.
			string[] multiConsumables = unParsedString.Split( separator );
			if(multiConsumables.Length > 1){
				foreach(string s in multiConsumables){
					string[] kvp = s.Split( countSeparator );
					// AddConsumable's result is not checked, so rejected pairs are left out of the
					// price.
					vp.AddConsumable(kvp[1], int.Parse(kvp[0]));
				}
			}
			else {
				string[] singleConsumable = unParsedString.Split( countSeparator );
				if(singleConsumable.Length > 1){
					vp.AddConsumable(singleConsumable[1], int.Parse(singleConsumable[0]));
				}
				else {
					string defaultItem = Shop.Instance.GetMoneyName(0);
					vp.AddConsumable(defaultItem, int.Parse(unParsedString));
				}
			}
			
			
			return vp;
		}
		
		public static VirtualPrice operator+(VirtualPrice vp1, VirtualPrice vp2){
			VirtualPrice val = new VirtualPrice(vp1);
			val.AddVirtualPrice(vp2);
			return val;
		}
		
		public static VirtualPrice operator-(VirtualPrice vp1, VirtualPrice vp2){
			VirtualPrice val = new VirtualPrice(vp1);
			val.SubstractVirtualPrice(vp2);
			return val;
		}
		
		public static VirtualPrice operator*(VirtualPrice vp1, float scalar){
			VirtualPrice val = new VirtualPrice(vp1);
			val.MultiplyByScalar(scalar);
			return val;
		}
		
		public static VirtualPrice operator/(VirtualPrice vp1, float scalar){
			VirtualPrice val = new VirtualPrice(vp1);
			// Division multiplies by the reciprocal, so {gold:7} / 2 gives 3.5, which rounds to 4.
			val.MultiplyByScalar( 1 / scalar);
			return val;			
		}
	}
}
