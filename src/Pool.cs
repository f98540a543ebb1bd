/*
 * Holds weighted entries and picks one at random, skipping locked entries and those excluded by
 * tag or id. TryGetRandom first sums the weights of the eligible entries and rolls an integer from
 * 1 to that total using the run RNG. It then walks the same eligible list, subtracting each weight
 * until the roll reaches zero. Reward-pool entries in one of the player's favourite sticker
 * categories get a scaled weight in both passes, so the total and the walk agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class Pool<T> where T : IWeight {
	private string _id;
	private readonly List<T> _entries;

	public Pool(string id) {
		_id = id;
		_entries = new List<T>();
	}

	public void AddEntry(T entry) {
		_entries.Add(entry);
	}

	public void Clear() {
		_entries.Clear();
	}

	/// <summary>
	/// Entries that don't implement IUnlock count as unlocked, and exclusions are ignored. It
	/// returns as soon as the count reaches amount, and an empty pool returns false even for amount
	/// 0.
	/// </summary>
	public bool HasAtLeastUnlocked(int amount) {
		int current = 0;
		foreach (T entry in _entries) {
			if (entry is IUnlock unlock) {
				if (unlock.IsLocked()) {
					continue;
				}
			}

			current++;
			if (current >= amount) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Evaluated lazily, with tag and id exclusions applied only when their arrays are non-empty.
	/// </summary>
	public IEnumerable<T> GetUnlocked(string[] excludeTags = null, string[] excludeIds = null) {
		foreach (T t in _entries) {
			if (excludeTags != null && excludeTags.Length > 0 && t is IItemTags tags && tags.ContainsAnyTags(excludeTags)) {
				continue;
			}

			if (excludeIds != null && excludeIds.Length > 0 && t is IId id && excludeIds.Contains(id.Id)) {
				continue;
			}

			if (t is IUnlock unlock && unlock.IsLocked()) {
				continue;
			}

			yield return t;
		}
	}

	public bool TryGetRandom(string[] excludeTags, string[] excludeIds, out T result) {
		string[] playerFavoriteStickerCategories = RunInfo.GetPlayerFavoriteStickerCategories();
		int max = GetTotalWeight(excludeTags, playerFavoriteStickerCategories, excludeIds);
		// With eligible weights 3 and 5 the total is 8. A roll of 4 leaves 1 after the first entry
		// and -4 after the second, so the second entry is picked.
		int hit = RunInfo.RNG.RandiRange(1, max);
		int orgHit = hit;

		T[] array = GetUnlocked(excludeTags, excludeIds).ToArray();

		if (!array.Any()) {
			GD.PrintErr("No unlocks found (pool id: '" + _id + "')");
			result = default;
			return false;
		}

		foreach (T t in array) {
			int weight = t.Weight;
			if (t is RewardPoolRepository.RewardPoolRepositoryEntry entry) {
				if (entry.Categories.Any(c => playerFavoriteStickerCategories.Contains(c))) {
					// The scaled weight is truncated to int the same way as in GetTotalWeight, so
					// both sums match.
					weight = (int)(weight * RunInfo.GetStickerRewardWeightMultiplier());
				}
			}

			hit -= weight;
			if (hit <= 0) {
				result = t;
				return true;
			}
		}

		// Reached only when the roll is larger than the weights walked here.
		GD.PrintErr($"Failed to find entry ({typeof(T)}). (rolled hit: {orgHit}. Total weight: {max})");
		result = default;
		return false;
	}

	private int GetTotalWeight(string[] excludeTags, string[] playerFavoriteStickerCategories = null, string[] excludeIds = null) {
		return GetUnlocked(excludeTags, excludeIds).Sum(t => {
			int weight = t.Weight;
			if (playerFavoriteStickerCategories != null && t is RewardPoolRepository.RewardPoolRepositoryEntry entry) {
				if (entry.Categories.Any(c => playerFavoriteStickerCategories.Contains(c))) {
					weight = (int)(weight * RunInfo.GetStickerRewardWeightMultiplier());
				}
			}

			return weight;
		});
	}
}
