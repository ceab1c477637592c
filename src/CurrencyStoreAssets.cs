/// See the Mobile Indie Store project wiki (https://github.com/soomla/unity3d-store/wiki)
/// if you have questions about the store and how to fill out these assets.

using System.Collections.Generic;
using Soomla.Store;

/// <summary>
/// Supplies the store with a fixed catalog: one coin currency, one real-money coin pack, and goods
/// priced in coins and grouped into three categories. Every item is a public static field, so all
/// instances and all calls to the getter methods share the same item objects. The getters only wrap
/// those objects in new arrays.
/// </summary>
public class CurrencyStoreAssets : IStoreAssets {
    /// <summary>
    /// The constructor is empty because the class holds no instance state. The static fields are
    /// built once, in declaration order, before the class is first used.
    /// </summary>
    public CurrencyStoreAssets() {
    }
	/** Static Final Members **/
	public static VirtualCurrency COIN_CURRENCY = new VirtualCurrency(
		"Coin",												// Name
        "Coin currency",									// Description
		"coin_currency_ID"									// Item ID
	);

	/// <summary>
	/// The fifth argument ties this pack to its currency by id string, so it must equal the id
	/// given to COIN_CURRENCY above; changing only one of the two breaks the link. The pack is
	/// bought with real money through the market product id. It grants 50000 coins, which pays for
	/// exactly one 50000-coin crown, or five 10000-coin Pona unlocks.
	/// </summary>
	public static VirtualCurrencyPack HUND_COIN_PACK = new VirtualCurrencyPack(
		"50000 Coins",										// Name
		"50000 coin currency units",	    				// Description
		"coins_50000_ID",									// Item ID
		50000,												// Number of currencies in the pack
		"coin_currency_ID",									// The currency associated with this pack
		new PurchaseWithMarket(
			"crazyhorse_coinpack_standard",
			1.99
		)
	);

    /// <summary>
    /// A LifetimeVG is a good that is bought once and then kept. Its price is 10000 units of the
    /// currency with id "coin_currency_ID", taken from the player's coin balance. Horse prices rise
    /// down the list: 10000, 20000, 25000, 30000 and 40000.
    /// </summary>
    public static VirtualGood PONA_UNLOCK = new LifetimeVG(
        "Unlock Pona",              // Name
        "Unlocks Pona",    // Description
        "pona_unlock_ID",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 10000)
    );

    /// <summary>
    /// Costs 20000 coins, twice Pona's price. One 50000 pack covers two of these purchases with
    /// 10000 coins left over.
    /// </summary>
    public static VirtualGood CLINT_UNLOCK = new LifetimeVG(
        "Unlock Clint",              // Name
        "Unlocks Clint",    // Description
        "clint_unlock_ID",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 20000)
    );

    /// <summary>
    /// Costs 25000 coins, exactly half of one coin pack.
    /// </summary>
    public static VirtualGood TROY_UNLOCK = new LifetimeVG(
        "Unlock Troy",              // Name
        "Unlocks Troy",    // Description
        "troy_unlock_ID",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 25000)
    );

    /// <summary>
    /// Costs 30000 coins. After buying this from a full pack, 20000 coins remain, which is enough
    /// for Clint.
    /// </summary>
    public static VirtualGood STALLIOS_UNLOCK = new LifetimeVG(
        "Unlock Stallios",              // Name
        "Unlocks Stallios",    // Description
        "stallios_unlock_ID",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 30000)
    );

    /// <summary>
    /// Costs 40000 coins, the highest horse price. Buying it from one full pack leaves 10000 coins,
    /// which is exactly Pona's price.
    /// </summary>
    public static VirtualGood UNA_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "una_unlock_ID",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 40000)
    );

    /// <summary>
    /// The accessories start here. Their item ids drop the "_ID" suffix used above. The store
    /// tracks each balance by item id, so every id here must differ from every other item's id.
    /// </summary>
    public static VirtualGood PIRATE_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "pirateHat",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 3000)
    );

    public static VirtualGood GHOST_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "ghostHat",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 3000)
    );

    /// <summary>
    /// At 1500 coins this is the lowest price of any good in the catalog. One pack would cover it
    /// 33 times, with 500 coins left.
    /// </summary>
    public static VirtualGood HIPSTER_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "hipsterGear",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 1500)
    );

    public static VirtualGood RAINBOW_WIG_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "discoWig",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 5000)
    );

    public static VirtualGood FEZ_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "fez",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 5000)
    );

    public static VirtualGood BEARD_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "beard",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 8000)
    );

    public static VirtualGood SNORKEL_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "snorkel",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 5000)
    );

    public static VirtualGood BOWLER_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "bowler",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 3000)
    );

    /// <summary>
    /// At 50000 coins this is the highest accessory price, equal to a whole coin pack.
    /// </summary>
    public static VirtualGood CROWN_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "crown",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 50000)
    );

    /// <summary>
    /// Costs 15000 coins, the same price as the seagull hat, fairy hat and troll hair below.
    /// </summary>
    public static VirtualGood MEXICAN_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "mexican",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 15000)
    );

    public static VirtualGood DICTATOR_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "dictator",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 8000)
    );

    public static VirtualGood VIKING_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "viking",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 5000)
    );

    /// <summary>
    /// Costs 12000 coins, the same as the army hat. Buying both takes 24000 of a pack's 50000.
    /// </summary>
    public static VirtualGood DIVING_HELMET_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "diving",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 12000)
    );

    public static VirtualGood TOP_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "tophat",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 6000)
    );

    public static VirtualGood SEAGULL_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "seagullhat",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 15000)
    );

    public static VirtualGood FAIRY_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "fairy",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 15000)
    );

    public static VirtualGood ARMY_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "army",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 12000)
    );

    public static VirtualGood CREEPY_HAT_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "creeperhat",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 13000)
    );

    /// <summary>
    /// This is the last lifetime good. It is also the last id in the accessory category list, so a
    /// new accessory must be added here, to that list and to GetGoods.
    /// </summary>
    public static VirtualGood TROLL_HAIR_UNLOCK = new LifetimeVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "trollhair",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 15000)
    );

    /// <summary>
    /// A SingleUseVG can be bought again and again. Each purchase adds one unit to a balance, and
    /// that balance is used up when the item is consumed, unlike the lifetime goods above. Each
    /// rocket costs 7500 coins, so two cost 15000.
    /// </summary>
    public static VirtualGood ROCKET_ITEM = new SingleUseVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "rocketBoostItem",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 7500)
    );

    public static VirtualGood JOCKEY_ITEM = new SingleUseVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "jockeyItem",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 7500)
    );

    /// <summary>
    /// Costs 10000 coins per use. A full pack buys five of these.
    /// </summary>
    public static VirtualGood COIN_MULTIPLIER_ITEM = new SingleUseVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "coinMultiplierItem",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 10000)
    );

    public static VirtualGood MAGNET_ITEM = new SingleUseVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "magnetItem",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 5000)
    );

    /// <summary>
    /// Costs 15000 coins per use, the highest consumable price. Three of these take 45000 of a
    /// pack.
    /// </summary>
    public static VirtualGood EXTRA_LIFE = new SingleUseVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "extraLifeItem",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 15000)
    );

    /// <summary>
    /// Costs 2500 coins per use, the lowest consumable price. Exactly twenty fit in one 50000 pack.
    /// </summary>
    public static VirtualGood BOMB_BOUNCE = new SingleUseVG(
        "Unlock Una",              // Name
        "Unlocks Una",    // Description
        "bombbounce",                // Item ID
        new PurchaseWithVirtualItem(
                "coin_currency_ID", 2500)
    );

    //VIRTUAL CATEGORIES
    public static VirtualCategory HORSE_CATEGORY = new VirtualCategory(
            "Horses", new List<string>(new string[]{
        PONA_UNLOCK.ItemId, CLINT_UNLOCK.ItemId, TROY_UNLOCK.ItemId, STALLIOS_UNLOCK.ItemId, UNA_UNLOCK.ItemId
    }));

    /// <summary>
    /// This list reads ItemId from the goods fields declared above. Static initializers run from
    /// top to bottom, so if a category were moved above the goods, it would read ItemId from a
    /// still-null field, and building the class would fail. These nineteen ids match the accessory
    /// entries in GetGoods.
    /// </summary>
    public static VirtualCategory ACCESSORY_CATEGORY = new VirtualCategory(
            "Accessories", new List<string>(new string[]{
        PIRATE_HAT_UNLOCK.ItemId, GHOST_HAT_UNLOCK.ItemId, HIPSTER_UNLOCK.ItemId, RAINBOW_WIG_UNLOCK.ItemId, FEZ_UNLOCK.ItemId, BEARD_UNLOCK.ItemId, SNORKEL_UNLOCK.ItemId, BOWLER_HAT_UNLOCK.ItemId, CROWN_UNLOCK.ItemId, MEXICAN_HAT_UNLOCK.ItemId, DICTATOR_HAT_UNLOCK.ItemId, VIKING_HAT_UNLOCK.ItemId, DIVING_HELMET_UNLOCK.ItemId, TOP_HAT_UNLOCK.ItemId, SEAGULL_HAT_UNLOCK.ItemId, FAIRY_HAT_UNLOCK.ItemId, ARMY_HAT_UNLOCK.ItemId, CREEPY_HAT_UNLOCK.ItemId, TROLL_HAIR_UNLOCK.ItemId
    }));

    /// <summary>
    /// Lists the six consumable ids in a different order from their declarations. GetGoods returns
    /// the same six goods, in the same order as this list.
    /// </summary>
    public static VirtualCategory ITEM_CATEGORY = new VirtualCategory(
            "Horses", new List<string>(new string[]{
        ROCKET_ITEM.ItemId, MAGNET_ITEM.ItemId, COIN_MULTIPLIER_ITEM.ItemId, JOCKEY_ITEM.ItemId, EXTRA_LIFE.ItemId, BOMB_BOUNCE.ItemId
    }));

    /// <summary>
    /// Reports a fixed version number for this asset set to the store.
    /// </summary>
    public int GetVersion() {
        return 3;
    }

	/** IStoreAssets Methods **/

	public VirtualCurrency[] GetCurrencies() {
		// Returns a new one-element array on each call. Replacing an entry in the returned array
		// does not touch the static field, but changing the currency object it holds does.
		return new VirtualCurrency[]{COIN_CURRENCY};
	}

	public VirtualGood[] GetGoods() {
        // Returns 30 goods: 5 horses, 19 accessories and 6 consumables. Together they are every id
        // named by the three categories below, each listed once. A good declared above but left
        // out of this array would not be registered with the store.
        return new VirtualGood[]{PONA_UNLOCK, CLINT_UNLOCK,
            TROY_UNLOCK, STALLIOS_UNLOCK, UNA_UNLOCK, PIRATE_HAT_UNLOCK,
            GHOST_HAT_UNLOCK, HIPSTER_UNLOCK, RAINBOW_WIG_UNLOCK, FEZ_UNLOCK,
            BEARD_UNLOCK, SNORKEL_UNLOCK, BOWLER_HAT_UNLOCK, CROWN_UNLOCK,
            MEXICAN_HAT_UNLOCK, DICTATOR_HAT_UNLOCK, VIKING_HAT_UNLOCK,
            DIVING_HELMET_UNLOCK, TOP_HAT_UNLOCK, SEAGULL_HAT_UNLOCK,
            FAIRY_HAT_UNLOCK, ARMY_HAT_UNLOCK, CREEPY_HAT_UNLOCK, TROLL_HAIR_UNLOCK,
            ROCKET_ITEM, MAGNET_ITEM, COIN_MULTIPLIER_ITEM, JOCKEY_ITEM, EXTRA_LIFE
            , BOMB_BOUNCE };
	}

	public VirtualCurrencyPack[] GetCurrencyPacks() {
		// The only pack, so HUND_COIN_PACK is the single way to buy coins with real money in this
		// catalog.
		return new VirtualCurrencyPack[] {HUND_COIN_PACK};
	}

    public VirtualCategory[] GetCategories() {
        // Returns the categories in the order horses, accessories, consumables. Each category
        // holds only id strings, which resolve to the goods that GetGoods returns.
        return new VirtualCategory[]{HORSE_CATEGORY, ACCESSORY_CATEGORY, ITEM_CATEGORY};
    }
}
