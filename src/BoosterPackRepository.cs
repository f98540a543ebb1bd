/*
 * Builds a table of booster packs from CSV rows and turns its entries into scene instances.
 * ReadLine parses each row into a BoosterPackData keyed by its id, and Initialize empties the
 * table. PreloadScenes loads every pack's scene into a static cache shared by all instances, and
 * CreateBoosterPack instantiates from that cache. PreloadScenes must therefore run after the rows
 * are read and before any pack is created.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public class BoosterPackRepository : CSVReader
{
  private readonly Dictionary<StringName, BoosterPackData> _boosterPacks;
  static Dictionary<StringName, PackedScene> _cachedScenes;
  public BoosterPackRepository()
  {
    _boosterPacks = new Dictionary<StringName, BoosterPackData>();
  }

  public IEnumerable<BoosterPackData> GetAllBoosterPacks() => _boosterPacks.Values;

  /// <summary>
  /// The dictionary indexer throws KeyNotFoundException for an unknown id.
  /// </summary>
  public BoosterPackData GetBoosterPack(StringName id) => _boosterPacks[id];

  public void PreloadScenes()
  {
    // Once the cache exists, later calls return at once, so packs read after the first call get no
    // cached scene.
    if (_cachedScenes != null) return;
    _cachedScenes = new Dictionary<StringName, PackedScene>();
    foreach ((StringName id, BoosterPackData data) in _boosterPacks)
    {
      _cachedScenes[id] = GD.Load<PackedScene>(data.ScenePath);
    }
  }

  protected override void ReadLine(string[] line)
  {
    // Rows with fewer than nine columns are logged and skipped, and any extra columns are ignored.
    if (line.Length < 9)
    {
      GD.Print("BoosterPackRepository: invalid line '" + string.Join(",", line) + "'");
      return;
    }

    string boosterPackId = line[0];
    // Splits on semicolons and drops empty parts, so an empty cell yields an empty array and
    // "a;;b" yields [a, b].
    string[] unlockRequirements = line[1].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray();    
    string[] unlockRequirementsAnyOne = line[2].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray();
    string scenePath = line[3];
    string rewardPoolId = line[4];
    // int.Parse throws on an empty or non-numeric cell in any of the four numeric columns.
    int rewardCount = int.Parse(line[5]);
    int price = int.Parse(line[6]);
    int limit = int.Parse(line[7]);
    int guaranteedSpecialsCount = int.Parse(line[8]);
    
    // Add throws if two rows share an id.
    _boosterPacks.Add(boosterPackId, new BoosterPackData
    {
      Id = boosterPackId,
      UnlockRequirements = unlockRequirements,
      AnyOneOfUnlockRequirements = unlockRequirementsAnyOne,
      ScenePath = scenePath,
      RewardPoolId = rewardPoolId,
      RewardCount = rewardCount,
      Price = price,
      Limit = limit,
      GuaranteedSpecialsCount = guaranteedSpecialsCount
    });
  }

  protected override void Initialize() => _boosterPacks.Clear();

  public IEnumerable<BoosterPackData> GetUnlockedBoosterPacks()
  {
    foreach (BoosterPackData bp in _boosterPacks.Values)
    {
      // Lazily yields, so unlock state is checked each time the sequence is enumerated, not when
      // it is created.
      if (bp.IsUnlocked()) yield return bp;
    }
  }

  public BoosterPack CreateBoosterPack(StringName boosterPackId, bool hasQuantity = false, bool hasPrice = false)
  {
    // Throws if PreloadScenes has not run or if the id has no cached scene.
    BoosterPack satchel = _cachedScenes[boosterPackId].Instantiate<BoosterPack>();
    satchel.Initialize(boosterPackId, hasQuantity, hasPrice);
    return satchel;
  }
}
