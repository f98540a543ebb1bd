/*
 * Parses opponent rows into immutable OpponentData keyed by id. It also resolves a requested
 * opponent id to a row, rewriting the id first for a static forced opponent and then for the run's
 * difficulty. Row ids carry suffixes such as "-A1", "-RELAXED" or "-NORMAL". The "-A1" form stands
 * for Hard and is swapped for the current difficulty's suffix. When the rewritten id is unknown,
 * the first stored row is returned instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Godot;

public class OpponentData : IUnlock, IId {
	public string Id { get; }
	public string Name { get; }
	public bool Enabled { get; }
	public string[] UnlockRequirements { get; }
	public string[] AnyOneOfUnlockRequirements { get; }
	public string DeckId { get; }
	public string AIAgent { get; }
	public string StatName { get; }
	public string EventTexturePath { get; }
	public string EventTooltip { get; }
	public string AvatarPath { get; }
	public string CharacterPath { get; }
	public string[] ItemIds { get; }

	public OpponentData(string id, string name, bool enabled, string[] unlockRequirements, string[] anyOneOfUnlockRequirements, string deckId, string aiAgent, string statName, string eventTexturePath, string eventTooltip, string avatarPath, string characterPath, string[] itemIds) {
		Id = id;
		Name = name;
		Enabled = enabled;
		UnlockRequirements = unlockRequirements;
		AnyOneOfUnlockRequirements = anyOneOfUnlockRequirements;
		DeckId = deckId;
		AIAgent = aiAgent;
		StatName = statName;
		EventTexturePath = eventTexturePath;
		EventTooltip = eventTooltip;
		AvatarPath = avatarPath;
		CharacterPath = characterPath;
		ItemIds = itemIds;
	}

	public string GetStoryEventContext() {
		return ParseCharacterIdFromCharacterPath();
	}

	public string ParseCharacterIdFromCharacterPath() {
		if (string.IsNullOrEmpty(CharacterPath)) {
			return "";
		}
		// Splitting on both '/' and '.' makes the second-to-last piece the file name without its
		// extension: "Characters/Foo_Bar_2.tscn" gives ["Characters", "Foo_Bar_2", "tscn"], so the
		// result is "Foo_Bar_2". The path therefore needs an extension.
		string[] split = CharacterPath.Split('/', '.');
		return split[^2];
	}

	public string ParseBaseCharacterIdFromCharacterPath() {
		if (string.IsNullOrEmpty(CharacterPath)) {
			return "";
		}

		// Keeps the first two underscore-separated parts, so "Foo_Bar_2" becomes "Foo_Bar"; the
		// name needs at least two such parts.
		return string.Join("_", ParseCharacterIdFromCharacterPath().Split('_')[..2]);
	}
}

public class OpponentRepository : CSVReader {
	private readonly Dictionary<StringName, OpponentData> _opponents;

	public OpponentRepository() {
		_opponents = new Dictionary<StringName, OpponentData>();
	}

	private string GetDifficultyLevelIdentifier() {
		// Hard maps to "A1", the suffix the row ids use by default.
		return RunInfo.DifficultyLevel switch {
			DifficultyLevel.Relaxed => "RELAXED",
			DifficultyLevel.Normal => "NORMAL",
			DifficultyLevel.Hard => "A1",
			_ => throw new ArgumentOutOfRangeException()
		};
	}

	/// <summary>
	/// Static, so it holds across every repository instance until ForceOpponent sets it again; null
	/// or empty turns forcing off.
	/// </summary>
	private static string _forcedOpponent;

	public static void ForceOpponent(StringName opponentId) {
		_forcedOpponent = opponentId;
	}

	public IEnumerable<StringName> OpponentIds => _opponents.Keys;

	public OpponentData GetOpponent(string opponentId) {
		if (opponentId == null) {
			throw new ArgumentNullException(nameof(opponentId));
		}

		bool replaceWithDifficulty = true;

		// A forced id that already has a difficulty suffix is used as is, with no difficulty
		// rewrite. Otherwise the base name before "-A" in the requested id is swapped for the
		// forced name: "Foo-A1" forced to "Bar" becomes "Bar-A1". That path needs the requested id
		// to contain "-A".
		if (!string.IsNullOrEmpty(_forcedOpponent)) {
			if (_forcedOpponent.Contains("-A") || _forcedOpponent.Contains("-RELAXED") || _forcedOpponent.Contains("-NORMAL")) {
				opponentId = _forcedOpponent;
				replaceWithDifficulty = false;
			} else {
				string existingOpponent = opponentId[..opponentId.IndexOf("-A", StringComparison.Ordinal)];
				opponentId = opponentId.Replace(existingOpponent, _forcedOpponent);
			}
		}

		// For example, "Bar-A1" becomes "Bar-NORMAL" on Normal and "Bar-RELAXED" on Relaxed, while
		// Hard keeps "-A1".
		if (replaceWithDifficulty && RunInfo.DifficultyLevel != DifficultyLevel.Hard && opponentId.Contains("-A1")) {
			opponentId = opponentId.Replace("-A1", "-" + GetDifficultyLevelIdentifier());
		}


		if (!_opponents.TryGetValue(opponentId, out var opponent)) {
			GD.PrintErr("Failed to get opponent with id: '" + opponentId + "'");
			// The fallback needs at least one row, because First throws on an empty dictionary.
			return _opponents.First().Value;
		}

		return opponent;
	}

	protected override void ReadLine(string[] line) {
		// Columns 0–11 are required. bool.Parse accepts only "true" or "false" (any case) in
		// column 2 and throws otherwise.
		if (line.Length < 12) {
			GD.Print("OpponentRepository: invalid line '" + string.Join(",", line) + "'");
			return;
		}

		// Written through the indexer, so a later row with the same id replaces the earlier one.
		string id = line[0];
		string name = line[1];
		bool enabled = bool.Parse(line[2]);
		string[] unlockReqs = line[3].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray();
		string[] anyOneOfUnlockReqs = line[4].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray();
		string deck = line[5];
		string aiAgent = line[6];
		string statName = line[7];
		string eventTexturePath = line[8];
		string eventTooltip = line[9];
		string avatarPath = line[10];
		string characterPath = line[11];
		// Next (optional) lines are "starter items". For each line check if one exists. If one does, add it to the list of items.
		List<String> startItems = new();
		// Every column from index 12 on is a starter item id, and blank cells are skipped.
		for (int i = 12; i < line.Length; i++) {
			string item = line[i];
			if (!string.IsNullOrWhiteSpace(item) && !string.IsNullOrEmpty(item)) {
				startItems.Add(item);
			}
		}

		// Add to opponents
		_opponents[id] = new OpponentData(id, name, enabled, unlockReqs, anyOneOfUnlockReqs, deck, aiAgent, statName, eventTexturePath, eventTooltip, avatarPath, characterPath, startItems.ToArray());
	}

	protected override void Initialize() {
		_opponents.Clear();
	}
}
