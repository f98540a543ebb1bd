/*
 * Decides whether an IUnlock is locked by checking completed achievement ids. Every required id
 * and at least one any-one-of id must be completed, and an empty list imposes nothing. With
 * achievements off and testing off, nothing is locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

public static class UnlockExtensions {
	public static bool IsLocked(this IUnlock unlock, string[] newAchievements = null) {

		if (!StartScene.Instance.TestAchievementsWithoutSteam && !Achievements.Enabled) {
			return false;
		}

		// Given newAchievements, the requirements are checked against them alone.
		var completed = newAchievements ?? (IEnumerable<string>)RunInfo.CompletedAchievements;

		if (unlock.UnlockRequirements.Any()) {
			if (!unlock.UnlockRequirements.All(requirement => completed.Contains(requirement))) {
				return true;
			}
		}

		if (unlock.AnyOneOfUnlockRequirements.Any()) {
			if (!unlock.AnyOneOfUnlockRequirements.Any(requirement => completed.Contains(requirement))) {
				return true;
			}
		}

		return false;
	}

	public static bool IsUnlocked(this IUnlock unlock, string[] newAchievements = null) {
		return !unlock.IsLocked(newAchievements);
	}
}
