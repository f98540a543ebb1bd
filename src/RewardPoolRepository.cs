/*
 * Builds named reward pools from rows, one Pool per pool id, with each row becoming a weighted
 * entry for a sticker, item or booster pack. Unlock requirements, and categories for stickers, are
 * copied from the sticker, item and booster-pack repositories, so those must be filled before this
 * one reads its rows. Each entry also carries percentage chances that RollStickerEffect uses to
 * pick a sticker effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class RewardPoolRepository : CSVReader {
	public class RewardPoolRepositoryEntry : IWeight, IUnlock, IId {
		/// <summary>
		/// Combines reward id and type, for example "Foo" and "Sticker" give "Foo-Sticker"; this is
		/// the value Pool's excludeIds are matched against.
		/// </summary>
		public string Id => RewardId + "-" + RewardTypeId;
		public string RewardPoolId;
		public string RewardId;
		public string RewardTypeId;
		public int Weight { get; set; }
		public float HoloChance { get; set; }
		public float GoldChance { get; set; }
		public float DisposableChance { get; set; }
		public float WornChance { get; set; }
		public string[] Categories { get; set; }
		public string[] UnlockRequirements { get; set; }
		public string[] AnyOneOfUnlockRequirements { get; set; }
		/// <summary>
		/// Static scratch list shared by every entry and cleared at the start of each roll.
		/// </summary>
		private static List<(Sticker.Effect, float)> _cachedList;
		public Sticker.Effect RollStickerEffect() {
			if (RewardTypeId != RewardTypes.Sticker) {
				return Sticker.Effect.None;
			}
			_cachedList ??= new List<(Sticker.Effect, float)>();
			_cachedList.Clear();

			_cachedList.Add((Sticker.Effect.Holographic, HoloChance));
			_cachedList.Add((Sticker.Effect.Gold, GoldChance));
			_cachedList.Add((Sticker.Effect.Worn, WornChance));
			_cachedList.Add((Sticker.Effect.Disposable, DisposableChance));

			// Chances are summed in ascending order, with ties kept in the order they were added.
			// For holo 5, gold 10, worn 0 and disposable 20, the running totals are worn 0, holo
			// 5, gold 15 and disposable 35. A roll of 12 gives Gold, and a roll of 50 gives None.
			float random = RunInfo.RNG.RandfRange(0, 100);

			float counter = 0;
			foreach ((Sticker.Effect effect, float chance) in _cachedList.OrderBy(c=>c.Item2)) {
				counter += chance;
				if (counter >= random) {
					return effect;
				}
			}
			return Sticker.Effect.None;
		}
	}

	private readonly Dictionary<StringName, Pool<RewardPoolRepositoryEntry>> _rewardPools;


	public RewardPoolRepository() {
		_rewardPools = new Dictionary<StringName, Pool<RewardPoolRepositoryEntry>>();
	}

	public Pool<RewardPoolRepositoryEntry> GetRewardPool(StringName rewardPoolId) {
		return _rewardPools[rewardPoolId];
	}

	/// <summary>
	/// Columns are pool id, reward id, reward type, weight, then holo, gold, worn and disposable
	/// chances, each clamped to 0–100. Shorter rows are printed and skipped.
	/// </summary>
	protected override void ReadLine(string[] line) {
		if (line.Length < 8) {
			GD.Print("RewardPoolRepository: invalid line '" + string.Join(",", line) + "'");
			return;
		}

		string rewardPoolId = line[0];
		// The pool is created on the first row that names it, even if that row is skipped later.
		if (!_rewardPools.ContainsKey(rewardPoolId)) {
			_rewardPools.Add(rewardPoolId, new Pool<RewardPoolRepositoryEntry>(rewardPoolId));
		}

		try {
			var pool = _rewardPools[rewardPoolId];
			var entry = new RewardPoolRepositoryEntry() {
				RewardPoolId = rewardPoolId,
				RewardId = line[1],
				RewardTypeId = line[2],
				Weight = Int32.Parse(line[3]),
				HoloChance = Mathf.Clamp(float.Parse(line[4]), 0f, 100f),
				GoldChance = Mathf.Clamp(float.Parse(line[5]), 0f, 100f),
				WornChance = Mathf.Clamp(float.Parse(line[6]), 0f, 100f),
				DisposableChance = Mathf.Clamp(float.Parse(line[7]), 0f, 100f),
				UnlockRequirements = Array.Empty<string>(),
				AnyOneOfUnlockRequirements = Array.Empty<string>(),
				Categories = Array.Empty<string>()
			};

			// Set unlock requirements based on type
			if (entry.RewardTypeId == RewardTypes.Sticker) {
				// Disabled stickers are dropped without a message.
				if (!GameDb.StickerRepository.IsStickerEnabled(entry.RewardId)) {
					return;
				}
				var stickerEntry = GameDb.StickerRepository.GetSticker(entry.RewardId);
				entry.UnlockRequirements = stickerEntry.UnlockRequirements;
				entry.AnyOneOfUnlockRequirements = stickerEntry.AnyOneOfUnlockRequirements;
				entry.Categories = stickerEntry.Categories;
			} else if (entry.RewardTypeId == RewardTypes.Item) {
				var itemEntry = GameDb.ItemsRepository.GetItem(entry.RewardId);
				entry.UnlockRequirements = itemEntry.UnlockRequirements;
				entry.AnyOneOfUnlockRequirements = itemEntry.AnyOneOfUnlockRequirements;
			} else if (entry.RewardTypeId == RewardTypes.BoosterPack) {
				var boosterEntry = GameDb.BoosterPackRepository.GetBoosterPack(entry.RewardId);
				entry.UnlockRequirements = boosterEntry.UnlockRequirements;
				entry.AnyOneOfUnlockRequirements = boosterEntry.AnyOneOfUnlockRequirements;

			}

			// Reward types other than these three, such as Coin, keep empty requirements and
			// categories, so they never count as locked.
			pool.AddEntry(entry);
		} catch (Exception) {
			GD.PrintErr("Failed to add reward pool entry: [" + string.Join(", ", line) + "]");
			throw;
		}
	}

	protected override void Initialize() {
		_rewardPools.Clear();
	}
}
