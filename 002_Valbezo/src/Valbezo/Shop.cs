/*
 * Builds the game's shop from a JSON resource and keeps it in step with patches from the
 * live-variables system. Loading parses money names, game items, single-item entries, in-apps,
 * packs and promos, in an order where each step can look up what the earlier steps produced.
 * Callers never receive the parsed entries themselves: lookups return proxies that are created on
 * first request and kept across reloads. On a reload, each proxy is relinked to the freshly parsed
 * entry of the same name. Patches are first loaded into a throwaway Shop, and only a patch that
 * loads there is applied to the real one.
 */
namespace Valbezo
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;
    using System.Linq;

    public class Shop
    {
        public enum EPurchaseResult
        {
            SUCCESS,
            CANCEL,
            INVALID_ITEM,
            ALREADY_BOUGHT,
            FAILED,
            ALREADY_BOUGHT_TODAY
        }

        /// <summary>
        /// Signature shared by the purchase completion events of prices and shop entries.
        /// </summary>
        public delegate void PurchaseCompleteEvent(string inAppName, EPurchaseResult result);

        /// <summary>
        /// The path actually loaded comes from the build config variable "valbezo.shop.resourcepath",
        /// not from this constant.
        /// </summary>
        private const string _jsonResourcePath = "Shop/Shop.json";
	    
	    /// <summary>
	    /// Money names in the order they were parsed; _moneyIndicesByName maps each name back to
	    /// its position in this list.
	    /// </summary>
	    private List<string> _moneyNames = new List<string>();
	    private Dictionary<string, int> _moneyIndicesByName = new Dictionary<string, int>();

	    /// <summary>
	    /// Freshly parsed entries, keyed by name and rebuilt on every load.
	    /// </summary>
	    private Dictionary<string, ConcreteShopEntry> _shopEntries = new Dictionary<string, ConcreteShopEntry>();
	    /// <summary>
	    /// Proxies handed out to callers. This dictionary is never cleared, so a proxy outlives
	    /// reloads and is relinked to the new entry of the same name.
	    /// </summary>
	    private Dictionary<string, ShopEntryProxy> _shopEntryProxies = new Dictionary<string, ShopEntryProxy>();
	    /// <summary>
	    /// Game items are never cleared on reload, and ParseGameItems skips names it already holds.
	    /// Existing GameItem objects therefore survive, together with any handlers attached to
	    /// them.
	    /// </summary>
	    private Dictionary<string, GameItem> _gameItems = new Dictionary<string, GameItem>();
	    
	    private Shop() 
	    {
	    }

	    private static Shop _instance = null; 
	    
	    static private string JSONResourcePath
        {
            get
            {
                return BuildConfigVariables.Instance.GetVariable("valbezo.shop.resourcepath");
            }
        }
	    
		///<summary>Get Dictionary representation of the json file.</summary>
        ///<returns>Dictionary representation of the json file.</returns>
        private Dictionary<string, object> GetJSONAsDictionaryFromFile()
        {
            string jsonResourcePath = JSONResourcePath;
            // A missing build variable returns null, which LoadShopFromJSON reports as a warning
            // rather than as an error.
            if (string.IsNullOrEmpty(jsonResourcePath))
            {
                return null;
            }
            
			TextAsset text = (TextAsset)Resources.Load(jsonResourcePath);
            
			if (text == null)
                return null;
			
			// MiniJSON yields nested objects as Dictionary<string, object>; a top level that is
			// not an object becomes null through the as cast.
			return MiniJSON.Json.Deserialize(text.text) as Dictionary<string, object>;
        }

        ///<summary>Load the shop from JSON.</summary>
		///<remarks> If any shop have been already loaded, they will override duplicates.</remarks>
	    ///<returns>Returns true if the shop was load.</returns>
        private bool LoadShopFromJSON()
	    {
            Dictionary<string, object> dict = GetJSONAsDictionaryFromFile();
            if (dict == null)
		    {
                ValbezoDebug.LogWarning("[Shop] Json cannot be deserialized. Did you forget to set the build config valbezo.shop.resourcepath ?");
                return false;
		    }

		    return LoadShopFromDictionary(dict);
	    }

        private bool LoadShopFromDictionary(Dictionary<string, object> dictionary)
        {
	        // Proxies are unlinked before the entries are cleared. Until the relinking loop
	        // further down runs, they refer to no stale entry.
	        foreach (var shopEntryProxy in _shopEntryProxies)
	        {
                shopEntryProxy.Value.BreakLink();
	        }          
			
            _shopEntries.Clear();
	        _moneyNames.Clear();
	        _moneyIndicesByName.Clear();

		    Dictionary<string, object> shopCategory = GetSubCategory(dictionary, "Shop");

	        if (shopCategory == null)
	        {
	            ValbezoDebug.LogError("[Shop] Dictionary does not contains \"Shop\" category.");
	            return false;
	        }

		    // Failures inside ParseShop are logged but do not stop the load. Only a missing "Shop"
		    // object or an empty item set makes this method return false.
		    ParseShop(shopCategory);

		    // Because _gameItems is not cleared, on a reload this check can pass on items that
		    // were parsed by an earlier load.
		    if (_gameItems.Count == 0)
		    {
		        ValbezoDebug.LogError("[Shop] Unable to find \"Items\" element within \"Shop\" element!");
		        return false;
		    }

            foreach (ShopEntry entry in _shopEntries.Values)
		    {
                if(entry.CheckDependencyIntegrity())
		       ValbezoDebug.LogError("[Shop] At least one of the dependencies within the shop entry \""+ entry.Name + "\" is not valid. Removing it.");
		    }

			foreach (var kv in _shopEntryProxies)
			{
				ShopEntryProxy shopProxy = kv.Value;

				// A proxy whose name vanished from the new data stays unlinked. It is only warned
				// about and is not removed from _shopEntryProxies.
				if (!_shopEntries.ContainsKey(shopProxy.Name))
				{
					ValbezoDebug.LogWarning("[Shop] A shop entry has been removed while reloading " + shopProxy.Name);
					continue;
				}

				shopProxy.UpdateShopEntry(_shopEntries[shopProxy.Name]);
			}
			
			// Listeners are told only after every surviving proxy points at the new entries.
			if (shopHasBeenLoaded != null)
			    shopHasBeenLoaded();
			
		    return true;
        }

        private void ParseShop(Dictionary<string, object> shopCategory)
	    {
	        Dictionary<string, object> moneyCategory = GetSubCategory(shopCategory, "MoneyNames");
	        Dictionary<string, object> itemCategory = GetSubCategory(shopCategory, "Items");
	        Dictionary<string, object> inAppCategory = GetSubCategory(shopCategory, "InApps");
	        Dictionary<string, object> packCategory = GetSubCategory(shopCategory, "Packs");
	        Dictionary<string, object> promoCategory = GetSubCategory(shopCategory, "Promos");

	        // The order below matters. Game items must exist before ParseItems looks them up. Item
	        // entries must exist before ParsePacks sums their prices. Promos come last so they can
	        // reach every entry, and standalone-disallowed items are removed only after the packs
	        // have used their prices.
	        if (moneyCategory != null)
	            ParseMoneys(moneyCategory);
	        
                
	        // Names of items marked canBeBoughtAlone = false: their entries leave the shop once the
	        // packs have summed their prices.
	        List<string> itemFallingWithinDependentFalseCategory = new List<string>();

	        if (itemCategory != null)
            {
				ParseGameItems(itemCategory);
                
                // Passed by ref but only appended to; ParseShop reads the list back after packs
                // are parsed.
                ParseItems(itemCategory, ref itemFallingWithinDependentFalseCategory);
			}  
               
	        if (inAppCategory != null)
            	ParseInApps(inAppCategory);

            
	        if (packCategory != null)
	            ParsePacks(packCategory);

	        if (promoCategory != null)
	            ParsePromos(promoCategory);
	        
	        foreach (string itemName in itemFallingWithinDependentFalseCategory)
	            _shopEntries.Remove(itemName);
	    }

	    public void ParseMoneys(Dictionary<string, object> moneyCategory)
	    {
	        // Only string values are kept; keys are ignored.
	        List<string> moneyNames = GetListFromDictionary<string>(moneyCategory);

	        foreach (string name in moneyNames)
	        {
	            _moneyNames.Add(name);
	            // Dictionary.Add throws if the same money name appears twice among the values.
	            _moneyIndicesByName.Add(name, _moneyNames.Count-1);
	        }
	   	}
				
		private void ParseGameItems(Dictionary<string, object> gameItems)
		{
	        foreach (var jItem in gameItems)
	        {
	            string itemName = jItem.Key;
                Dictionary<string, object> jItemContent = GetSubCategory(gameItems, itemName);

                bool itemIsConsumable;

                // MiniJSON yields JSON true/false as bool, so a quoted "true" fails this check and
                // falls back to the default.
                if (!GetAttributeValue(jItemContent, "consumable", out itemIsConsumable))
                {
                    itemIsConsumable = true;
                    ValbezoDebug.LogWarning("[Shop] Unable to parse the consumable attribute from the item named " + itemName + ". Defaulting to true.");
                }

				// An item already known from an earlier load is kept as is, so its consumable flag
				// and dependencies are not reread.
				if(!_gameItems.ContainsKey(itemName))
				{
					GameItem item = new GameItem(itemName, itemIsConsumable);
					LoadDependencies(jItemContent, item);
					_gameItems.Add(itemName, item);
	            }
			}
		}
     			
	    private void ParseItems(Dictionary<string, object> gameItems, ref List<string> toBeRemoved)
	    {
	        foreach (var jItem in gameItems)
	        {
	            string itemName = jItem.Key;
                Dictionary<string, object> jItemContent = GetSubCategory(gameItems, itemName);
                
                bool canBeBoughtAlone;

                if (!GetAttributeValue(jItemContent, "canBeBoughtAlone", out canBeBoughtAlone))
                {
                    canBeBoughtAlone = true;
                    ValbezoDebug.LogWarning("[Shop] Unable to parse the canBeBoughtAlone attribute from the item named " + itemName + ". Defaulting to true.");
                }

                string price;

                // The price may be written as a JSON string or a JSON integer, which MiniJSON
                // yields as long. A float or a missing price falls through to 0 with an error, and
                // either form ends up as a string for VirtualPrice.Parse.
                if (!GetAttributeValue(jItemContent, "price", out price))
                {
                    long priceNumber;

                    if (!GetAttributeValue(jItemContent, "price", out priceNumber))
                    {
                        ValbezoDebug.LogError("[Shop] Unable to retrieve or parse the price from the item named " + itemName + "... Probably an error. Defaulting to 0.");
                        priceNumber = 0;
                    }

                    price = priceNumber.ToString();
                }
                
	            GameItemList items = new GameItemList();
	            // Each item becomes an entry of its own, named after the item and holding just
	            // that one item.
	            items.AddGameItem(GetGameItem(itemName));

				ShopEntry entry = new ConcreteShopEntry(itemName, items);

	            // The ratio is still at whatever the constructor set, so the setter scales this
	            // price by that value.
	            entry.Price = VirtualPrice.Parse(price, entry.Name);

	            LoadDependencies(jItemContent, entry);
				LoadTags(jItemContent, entry);

	            AddToTheShop(entry);

	            // The entry is still added, so packs parsed later can read its price; ParseShop
	            // removes it afterwards.
	            if(!canBeBoughtAlone)
					toBeRemoved.Add(entry.Name);
	        }
	    }

		
	    ///<summary>Returns any Dictionary that are in JSON syntax in the object's dictionary.</summary>
        private Dictionary<string, object> GetSubCategory(Dictionary<string, object> category, string subCategoryName)
	    {
	        // Returns null both when the key is missing and when its value is not a JSON object,
	        // so callers can treat the two alike.
	        if (!category.ContainsKey(subCategoryName) || (category[subCategoryName] as Dictionary<string, object>) == null)
	            return null;

	        return category[subCategoryName] as Dictionary<string, object>;
	    }

        ///<summary>Returns any List of T that can be within a dictionary.</summary>
        private List<T> GetListFromDictionary<T>(Dictionary<string, object> category)
	    {
	        List<object> objects = new List<object>(category.Values);
	        List<T> result = new List<T>();

	        foreach (object o in objects)
	        {
	            // Values of any other type are skipped silently, so a list can come back shorter
	            // than the category, or empty.
	            if (o is T)
	            {
	                result.Add((T) o);
	            }
	        }

	        return result;
	    }

        ///<summary>Returns the attribute value (can be casted to <T>) in the dictionary.</summary>
        ///<remarcks>Returns true if attribute value was found and return its value in "value" parameter.</remarcks>
        private bool GetAttributeValue<T>(Dictionary<string, object> category, string attributeName, out T value)
        {
            if (category.ContainsKey(attributeName))
            {
                object attribute = category[attributeName];

                // The is test needs the exact runtime type. A JSON integer arrives as long and
                // fails for int or double, and a JSON number fails for string.
                if (attribute is T)
                {
                    value = (T) attribute;
                    return true;
                }
            }

            value = default(T);

            return false;
        }

	    public event Action<int> moneyHasChangedEvent;
	    
	    public event Action RestoreNonConsumablesHasFinished;

		public event Action shopHasBeenLoaded;

        private void AddToTheShop(ShopEntry newShopElement)
        {
            // The first entry registered under a name wins. An in-app or pack that shares a name
            // with an item, or with an earlier in-app or pack, is dropped.
            if (_shopEntries.ContainsKey(newShopElement.Name))
            {
                ValbezoDebug.LogError("[Shop] There is already a buyable with the name " + newShopElement.Name + "... Ignoring this one!");
                return;
            }

            if (!(newShopElement is ConcreteShopEntry))
            {
                ValbezoDebug.LogError("[Shop] Error when trying to add a new shop entry to the shop entry list, instrospection didn't reflect logic, the entry should be concrete");
            }

            _shopEntries.Add(newShopElement.Name, newShopElement as ConcreteShopEntry);
        }

        private void LoadDependencies(Dictionary<string, object> dependentCategory, DependentElement dependent)
        {
            Dependency[] dependencies = CreateDependenciesFromCategory(dependentCategory);

            if (dependencies == null)
                return;

            foreach (Dependency d in dependencies)
            {
                dependent.AddDependency(d);
            }
        }

        private Dependency[] CreateDependenciesFromCategory(Dictionary<string, object> dependentCategory)
        {
            // The key is spelled as it appears in the JSON data and must match exactly.
            Dictionary<string, object> depCategory = GetSubCategory(dependentCategory, "Dependancies");

            if (depCategory == null)
                return null;

            List<Dependency> dependencies = new List<Dependency>();

            // Each dependency object is checked for every kind of key independently, so one object
            // holding several keys yields several dependencies. The keys of the enclosing category
            // are ignored.
            foreach (var dep in depCategory)
			{
                if (dep.Value as Dictionary<string, object> != null)
                {
                    Dictionary<string, object> dict = dep.Value as Dictionary<string, object>;

                    string dependencyValue;

                    if (GetAttributeValue(dict, "gameplay", out dependencyValue))
                        dependencies.Add(DependencyFactory.CreateGameplayDependency(dependencyValue));

                    if (GetAttributeValue(dict, "item", out dependencyValue))
                        dependencies.Add(DependencyFactory.CreateItemDependency(dependencyValue));

                    if (GetAttributeValue(dict, "noItem", out dependencyValue))
                        dependencies.Add(DependencyFactory.CreateNoItemDependency(dependencyValue));

                    // Only the presence of a string value matters here; the value itself is not
                    // used.
                    if (GetAttributeValue(dict, "adds", out dependencyValue))
                        dependencies.Add(DependencyFactory.CreateAddsDependency());

					if (GetAttributeValue(dict, "or", out dependencyValue))
					{
					    // Any "or" value other than "gameplay" builds a non-gameplay "or". The
					    // nested "Dependancies" object is parsed recursively, and when it is
					    // missing the factory receives null.
					    bool gameplayBased = (dependencyValue == "gameplay");
					    Dictionary<string, object> orCategory = GetSubCategory(dict, "Dependancies");

						dependencies.Add(DependencyFactory.CreateOrDependency(gameplayBased, CreateDependenciesFromCategory(orCategory)));
					}
					
				}
			}

            return dependencies.ToArray();
        }

        private GameItemList LoadItems(Dictionary<string, object> pack, bool inApp)
	    {
	        GameItemList items = new GameItemList();

	        foreach (var item in pack)
	        {
	            string itemName = item.Key;
	            Dictionary<string, object> itemCategory = item.Value as Dictionary<string, object>;

	            if (itemCategory == null)
	            {
	                continue;
	            }

	            long itemNumber;

	            // JSON integers arrive as long; the value is narrowed to int when the item is
	            // added.
	            if (!GetAttributeValue(itemCategory, "number", out itemNumber))
	            {
	                ValbezoDebug.LogError("[Shop] Unable to retrieve the number from the item named " + itemName + " in a Pack or In-app... Probably error. Defaulting to 1.");
	                itemNumber = 1;
	            }

	            bool reducePriceIfAlreadyBought;
                
	            if (!GetAttributeValue(itemCategory, "reducePriceIfAlreadyBought", out reducePriceIfAlreadyBought))
	            {
	                ValbezoDebug.Log("[Shop] Unable to parse the reducePriceIfAlreadyBought attribute from the item named " + itemName + " in Pack or In-App. Defaulting to " + (!inApp) + ".");

	                reducePriceIfAlreadyBought = !inApp;
	            }
				else if(inApp && reducePriceIfAlreadyBought)
				{
                	ValbezoDebug.LogError("[Shop] attempt to reduce price if already bought in an in-app. This will be ignored.");	
				}

	            // In-apps never reduce their price for owned items. An explicit true is only
	            // logged and then cleared here, while the default is true for packs and false for
	            // in-apps.
	            reducePriceIfAlreadyBought = reducePriceIfAlreadyBought && !inApp;

                bool takePromoIntoAccount;

				if (!GetAttributeValue(itemCategory, "takePromoIntoAccount", out takePromoIntoAccount))
	            {
	                ValbezoDebug.Log("[Shop] Unable to parse the takePromoIntoAccount attribute from the item named " + itemName + " in Pack or In-App. Defaulting to true.");
					takePromoIntoAccount = true;
	            }

				bool ignoreGameplayDependencies = false;

	            if (!GetAttributeValue(itemCategory, "ignoreGameplayDependencies", out ignoreGameplayDependencies))
	            {
	                ValbezoDebug.Log("[Shop] Unable to parse the ignoreGameplayDependencies attribute from the item named " + itemName + " in Pack. Defaulting to " + inApp + ".");

	                // In-apps ignore gameplay dependencies by default, and packs respect them.
	                ignoreGameplayDependencies = inApp;
	            }

	            GameItem gameItem = GetGameItem(itemName);

                // An unknown item name is logged and left out, so a pack can end up with fewer
                // items than listed or none at all.
                if (gameItem != null)
                {
                    items.AddGameItem(gameItem, ignoreGameplayDependencies, (int)itemNumber, takePromoIntoAccount);
                    items[gameItem].ReducePriceIfAlreadyBought = reducePriceIfAlreadyBought;
                }
	            else
                {
                    ValbezoDebug.LogError("[Shop] requested items "+ itemName +" in pack does not exists");
                }
	        }

	        return items;
	    }

	    private void LoadTags(Dictionary<string, object> itemWithPossibleTags, ShopEntry shopElement)
	    {
	        Dictionary<string, object> tagsCategory = GetSubCategory(itemWithPossibleTags, "Tags");

	        if (tagsCategory == null)
	            return;

	        // Only the string values of the Tags object are added; its keys are ignored.
	        List<string> tagList = GetListFromDictionary<string>(tagsCategory);

	        foreach (string s in tagList)
	        {
	            shopElement.AddTag(s);
	        }      
	    }

	    private void ParseInApps(Dictionary<string, object> inApps)
	    {
	        foreach (var inApp in inApps)
	        {
	            string inAppName = inApp.Key;
	            Dictionary<string, object> inAppCategory = inApp.Value as Dictionary<string, object>;

	            if (inAppCategory == null)
	                continue;

                Dictionary<string, object> itemsCategory = GetSubCategory(inAppCategory, "Items");

                // An in-app without an "Items" object is skipped entirely and never becomes an
                // entry.
                if (itemsCategory == null)
                    continue;

                ShopEntry entry = new ConcreteShopEntry(inAppName, LoadItems(itemsCategory, true));

	            // InAppPrice is not a VirtualPrice, so the Price setter applies no ratio. Its type
	            // check also blocks any later switch to a virtual price.
	            entry.Price = new InAppPrice(entry.Name);
	            
	            LoadDependencies(inAppCategory, entry);

	            LoadTags(inAppCategory, entry);

	            AddToTheShop(entry);
	        }
	    }

	    private void ParsePacks(Dictionary<string, object> packs)
	    {
	        foreach (var pack in packs)
	        {
	            string packName = pack.Key;
	            Dictionary<string, object> packCategory = pack.Value as Dictionary<string, object>;

	            if (packCategory == null)
                {
                    continue;
                }

                double priceRatio = 1;

                // MiniJSON yields a whole number such as 1 as long, which fails the double test,
                // so only a ratio written with a fraction part is read. Any other value falls back
                // to 1 and is logged as an error.
                if (!GetAttributeValue(packCategory, "priceRatio", out priceRatio))
                {
                    ValbezoDebug.LogError("[Shop] Unable to retrieve the priceRatio from the pack named " + packName + "... Probably an error. Defaulting to 1.");
                    priceRatio = 1;
                }

                Dictionary<string, object> itemsCategory = GetSubCategory(packCategory, "Items");

                if (itemsCategory == null)
                    continue;

                GameItemList items = LoadItems(itemsCategory, false);

                VirtualPrice original = new VirtualPrice(packName);

                // Only items that still have a single-item shop entry contribute to the price. An
                // item with no entry of its own adds nothing, so a pack made only of such items
                // keeps the empty starting price.
                foreach (GameItem item in items)
                {
                    ConcreteShopEntry shopElement = null;
                     
                    _shopEntries.TryGetValue(item.Name, out shopElement);
                    
                    if(shopElement != null && shopElement.IsShopItem)
                        //assume that VirtualPrice as no promo
                        original += (shopElement.Price as VirtualPrice) * items[item].Quantity;
                }

				ShopEntry entry = new ConcreteShopEntry(packName, items);
	            // The ratio has to be set before Price, because the Price setter reads PriceRatio
	            // when it stores a VirtualPrice. In the other order, the summed price would be
	            // scaled by the ratio the constructor left.
	            entry.PriceRatio = (float) priceRatio;
	            
	            entry.Price = original;

	            LoadDependencies(packCategory, entry);

	            LoadTags(packCategory, entry);

	            AddToTheShop(entry);
	        }
	    }

	    private void ParsePromos(Dictionary<string, object> promos)
	    {
	        foreach (var promo in promos)
	        {
	            string promoName = promo.Key;
	            Dictionary<string, object> promoCategory = promo.Value as Dictionary<string, object>;

	            if (promoCategory == null)
                {
                    continue;
                }

                string promoType;

                // A promo missing its type, date or ids is skipped whole, with a warning.
                if (!GetAttributeValue(promoCategory, "type", out promoType))
                {
                    ValbezoDebug.LogWarning("[Shop] Unable to retrieve the type attribute of a Promo.");
                    continue;
                }

                string promoStartDate;

                if (!GetAttributeValue(promoCategory, "date", out promoStartDate))
                {
                    ValbezoDebug.LogWarning("[Shop] Unable to retrieve the date attribute of a Promo.");
                    continue;
                }

                string promoElements;

                // Make sure we can retrive id's first, if we can't then there's
                // no need to continue
                if (!GetAttributeValue(promoCategory, "ids", out promoElements))
                {
                    ValbezoDebug.LogWarning("[Shop] Unable to retrieve the ids attribute of a Promo.");
                    continue;
                }

                // The split does not trim, so "a, b" yields " b", which matches no entry. Ids that
                // match no entry are ignored.
                string[] list = promoElements.Split(',');

                foreach (string id in list)
                {
                    if (_shopEntries.ContainsKey(id))
                    {
						ShopEntry entry = _shopEntries[id];

                        // Each target entry gets its own promo instance. A later promo of the same
                        // kind on the same entry replaces the earlier one.
                        IPromo promoElement = PromoFactory.CreatePromo(promoType, promoStartDate, id);

                        if (promoElement is QuantityPromo)
                            entry.QuantityPromo = promoElement as QuantityPromo;
                        else if (promoElement is PricePromo)
                            entry.PricePromo = promoElement as PricePromo;
                    }
                }
	        }
	    }

		private void OnLiveVariableUpdated()
		{
            Dictionary<string, object> shopDic = GetShopDataWithPatch();
            if (shopDic == null)
            {
                ValbezoDebug.Log("[Shop] Nothing related to the shop in the LiveVariablePatch.");
                return;
            }

			// The patch is tried on a separate Shop first, so a patch that fails to load leaves
			// the current entries and proxies untouched.
			if(!CheckPatch(shopDic))
			{
                ValbezoDebug.LogError("[Shop] Problem with the downloaded patch. Could not load the shop with it. (version " + LiveVariablesSystem.Instance.CurrentLiveVariablesVersion + ").");
				return;
			}
			
			LoadShopFromDictionary(shopDic);
		}

		private bool CheckPatch(Dictionary<string, object> patchedShop)
		{
			Shop tmpShop = new Shop();
            Shop actualInstance = _instance;

			// Swapping the static instance makes any lookup through Instance during the trial load
			// resolve to the trial shop. The real instance is restored once the trial load
			// returns.
			_instance = tmpShop;

			bool result = tmpShop.LoadShopFromDictionary(patchedShop);

			_instance = actualInstance;

			return result;
		}

		private Dictionary<string, object> GetShopDataWithPatch()
		{
            Dictionary<string, object> baseShop = GetJSONAsDictionaryFromFile();
			// The patch starts from the unpatched JSON file each time, so successive live-variable
			// updates do not stack on one another.
			LiveVariables lvJSONPatch = new LiveVariables(baseShop);
            Dictionary<string, object> shopLiveVariables = LiveVariablesSystem.Instance.LiveVariables.GetCategoryContent("Shop", true);
 
            if (shopLiveVariables == null)
            {
                return null;
            }

			lvJSONPatch.PatchWithDictionary("Shop", shopLiveVariables);

            return lvJSONPatch.GetAllContent();
		}
 
        public string GetMoneyName(int moneyIndex)
        {
            // An index past the end falls back to the first money name after logging. With no
            // money names at all, the fallback index fails as well.
            if (moneyIndex >= _moneyNames.Count)
            {
				ValbezoDebug.LogError("[Shop] not enough money Names!");
                return _moneyNames[0];
            }

            return _moneyNames[moneyIndex];
        }

        public int GetMoneyIndex(string moneyName)
        {
            // An unknown name returns 0, the same as the first money, so callers cannot tell the
            // two apart.
            if (ContainsMoney(moneyName))
                return _moneyIndicesByName[moneyName];
            
            return 0;
        }

	    public int GetCurrentMoney(int moneyIndex)
	    {
            int currentValue;
            // The stored value is keyed by the money's name; a money with nothing stored reads as
            // 0.
            bool found = UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Shop, GetMoneyName(moneyIndex), out currentValue);

            return found ? currentValue : 0;
	    }

	    public bool ContainsMoney(string moneyName)
	    {
	        return _moneyIndicesByName.ContainsKey(moneyName);
	    }

	    /// <summary>
	    /// Only the new count is forwarded; the item and the old count are dropped.
	    /// </summary>
	    private void RaiseMoneyHasChangedEvent(GameItem moneyItem, int oldCount, int newMoney)
	    {
	        if (moneyHasChangedEvent != null)
	            moneyHasChangedEvent(newMoney);
	    }

	    public bool Buying
	    {
	        get { return PrivateShopInternalFacade.Instance.Buying; }
	    }

	    public bool Enabled
	    {
	        get { return PrivateShopInternalFacade.Instance.Enabled; }
	    }

	    ///<summary> Proxies are used so that the shop entries can be recreated to reflect new live varaibles</summary>
        private ShopEntryProxy CreateProxyForEntry(ConcreteShopEntry entry)
        {
            if (_shopEntryProxies.ContainsKey(entry.Name))
            {
                ValbezoDebug.LogError("[Shop] : trying create a new proxy for the same entry");
                return null;
            }

            ShopEntryProxy proxy = new ShopEntryProxy(_shopEntries[entry.Name]);

            proxy.InitLink();

            _shopEntryProxies.Add(entry.Name, proxy);

            return proxy;
        }
       
        public ShopEntry GetShopEntryBuyableWithVirtualMoney(string name)
		{
			// A pack name yields null even if the entry exists. Any other name yields an entry
			// only when it is a shop item, so in-apps also return null.
			return GetShopPack(name) == null ? GetShopItem(name) : null;
		}
        
		public ShopEntry GetShopPack(string name)
        {
            ShopEntry entry = GetShopEntry(name);

            if (entry != null && entry.IsShopPack)
                return entry;

            return null;
        }

        public ShopEntry GetShopItem(string name)
        {
            ShopEntry entry = GetShopEntry(name);

            if (entry != null && entry.IsShopItem)
                return entry;

            return null;
        }

	    public ShopEntry GetShopInApp(string name)
	    {
	        ShopEntry entry = GetShopEntry(name);

            if (entry != null && entry.IsShopInApp)
                return entry;

            return null;
	    }

        /// <summary>
        /// Returns the cached proxy when there is one, otherwise creates and caches one for a
        /// parsed entry. It returns null for an unknown name, and for a name whose entry was
        /// removed on reload but never proxied.
        /// </summary>
        public ShopEntry GetShopEntry(string name)
        {
            ShopEntry result = null;

            if (_shopEntryProxies.ContainsKey(name))
            {
                result = _shopEntryProxies[name];
            }
            else if (_shopEntries.ContainsKey(name))
            {
                result = CreateProxyForEntry(_shopEntries[name]);
            }

            return result;
        }

        public GameItem GetGameItem(string name)
        {
             if (_gameItems.ContainsKey(name))
                 return _gameItems[name];
            return null;
        }

	    public ICollection<string> ShopEntryNames
	    {
            get { return _shopEntries.Keys; }
	    }

	    public IEnumerable<ShopEntry> GetShopEntriesWithTag(string tag)
	    {
            HashSet<ShopEntry> result = new HashSet<ShopEntry>();

            // Proxies that already carry the tag come first, so callers keep receiving the same
            // proxy objects they were given before.
            IEnumerable<ShopEntryProxy> proxiesWithTag = _shopEntryProxies.Values.Where(proxy => proxy.HasTag(tag));

            Dictionary<string, ShopEntryProxy> proxiesByTag = new Dictionary<string, ShopEntryProxy>();

            foreach (var proxy in proxiesWithTag)
            {
                result.Add(proxy);
                proxiesByTag.Add(proxy.Name, proxy);
            }

            // Only entries without a tagged proxy get a new proxy here, which keeps one name from
            // appearing twice in the result.
            IEnumerable<KeyValuePair<string, ConcreteShopEntry>> entriesWithoutProxies = _shopEntries.Where(pair => (!proxiesByTag.ContainsKey(pair.Key) && pair.Value.HasTag(tag)));
            
            foreach (var pair in entriesWithoutProxies)
            {
                result.Add(CreateProxyForEntry(pair.Value));
            }

		    return result;
	    }

	    public static Shop Instance
	    {
	        get
	        {
	            // _instance is assigned before Init runs, so a call to Instance made during Init
	            // returns this same object instead of creating another. The result of Init is not
	            // checked.
	            if (_instance == null)
	            {
                    _instance = new Shop();
	                _instance.Init();
	            }

	            return _instance;
	        }
	    }

	    public bool Init()
        {
            // When the JSON cannot be loaded, Init stops here, without hooking money events,
            // restore notifications or live-variable updates.
            if (!LoadShopFromJSON()) 
                return false;

            foreach (var moneyName in _moneyNames)
	            GetGameItem(moneyName).OwnedCountHasChanged += RaiseMoneyHasChangedEvent;
	                
            PrivateShopInternalFacade.RestoreNonConsumablesHasFinishedInternal += OnRestoreNonConsumablesHasFinished;

			// If live variables have already arrived, the patch is applied at once; otherwise it
			// is applied when they arrive.
			if (!LiveVariablesSystem.Instance.LiveVariablesUpdated)
				LiveVariablesSystem.Instance.OnLiveVariablesUpdated += OnLiveVariableUpdated;
			else 
				OnLiveVariableUpdated();
			
            return PrivateShopInternalFacade.Instance.Init();
        }

        public void RestoreNonConsumable()
        {
            PrivateShopInternalFacade.Instance.RestoreItems();           
        }

        private void OnRestoreNonConsumablesHasFinished()
        {
            if (RestoreNonConsumablesHasFinished != null)
            {
                RestoreNonConsumablesHasFinished();
            }
        }

        public bool InAppsCanBeRestored
        {
            get { return PrivateShopInternalFacade.Instance.InAppsCanBeRestored; }
        }

		[Obsolete]
        public int CurrentMoney
		{
			get
			{
				int currentValue;
				if (UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Shop, MoneyName, out currentValue))
					return currentValue;

				return 0;
			}
		}

        public string MoneyName
		{
            // Returns the first parsed money name, and throws when no money names were loaded.
            get { return _moneyNames[0]; }
		}

	    public int CurrencyCount
	    {
	        get { return _moneyNames.Count;  }
	    }
    }
}
