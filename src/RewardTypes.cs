/// <summary>
/// String ids for reward kinds, matched against the reward-pool type column.
/// </summary>
public class RewardTypes {
	public static readonly string Sticker = "Sticker";
	public static readonly string Item = "Item";
	public static readonly string Coin = "Coin";

	public static readonly string BoosterPack = "BoosterPack";
	
}
