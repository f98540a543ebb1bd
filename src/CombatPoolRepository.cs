/*
 * Groups opponents into weighted combat pools read from CSV rows. Each row names a pool, and the
 * first row for an id creates that pool. The row's opponent is looked up in the shared opponent
 * repository, so opponent data must be loaded before this table. Only enabled opponents become
 * entries, and each entry takes its unlock requirements from the opponent rather than from the
 * row.
 */
using Godot;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

public class CombatPoolRepository : CSVReader
{
  /// <summary>
  /// A value type that is also deserialized from JSON event state. Id returns the opponent id, so
  /// entries are identified by opponent, not by pool.
  /// </summary>
  public struct CombatPoolEntry : IWeight, IUnlock, IId
  {
    public string Id => OpponentId;
    
    public string           CombatPoolId              { get; set; }
    public string           OpponentId                { get; set; }
    public string           BackgroundPath            { get; set; }
    public int              Weight                    { get; set; }
    public string           RandomRewardPoolId        { get; set; }
    public int              MinQuantity               { get; set; }
    public int              MaxQuantity               { get; set; }
    public string           FixedRewardPoolId         { get; set; }
    public int              CoinReward                { get; set; }
    public int              Fav                       { get; set; }
    public string[]         UnlockRequirements        { get; set; }
    public string[]         AnyOneOfUnlockRequirements{ get; set; }
  }

  public CombatPoolRepository()
  {
    _combatPools = new Dictionary<StringName, Pool<CombatPoolEntry>>();
  }

  /// <summary>
  /// Throws for an unknown id. A pool whose rows all name disabled opponents still exists but is
  /// empty, because the pool is created before the enabled check.
  /// </summary>
  public Pool<CombatPoolEntry> GetCombatPool(StringName combatPoolId) => _combatPools[combatPoolId];

  protected override void ReadLine(string[] line)
  {
    // Rows with fewer than ten columns are logged and skipped.
    if (line.Length < 10)
    {
      GD.Print("CombatPoolRepository: invalid line '" + string.Join(",", line) + "'");
      return;
    }

    string combatPoolId = line[0];
    if (!_combatPools.ContainsKey(combatPoolId))
    {
      _combatPools.Add(combatPoolId, new Pool<CombatPoolEntry>(combatPoolId));
    }
    Pool<CombatPoolEntry> pool = _combatPools[combatPoolId];

    string opponentId = line[1];
    OpponentData opponent = GameDb.OpponentRepository.GetOpponent(opponentId);

    // Blank quantity and coin cells default to 0. Weight and Fav are parsed directly and throw
    // when blank. These three cells are parsed before the enabled check, so a non-numeric value
    // throws even for a disabled opponent.
    int minQuantity = string.IsNullOrEmpty(line[5]) ? 0 : int.Parse(line[5]);
    int maxQuantity = string.IsNullOrEmpty(line[6]) ? 0 : int.Parse(line[6]);
    int coinsRewards = string.IsNullOrEmpty(line[8]) ? 0 : int.Parse(line[8]);

    if (opponent.Enabled)
    {
      pool.AddEntry(new CombatPoolEntry
      {
        CombatPoolId = combatPoolId,
        OpponentId = opponentId,
        BackgroundPath = line[2],
        Weight = int.Parse(line[3]),
        RandomRewardPoolId = line[4],
        MinQuantity = minQuantity,
        MaxQuantity = maxQuantity,
        FixedRewardPoolId = line[7],
        CoinReward = coinsRewards,
        Fav = int.Parse(line[9]),
        UnlockRequirements = opponent.UnlockRequirements,
        AnyOneOfUnlockRequirements = opponent.AnyOneOfUnlockRequirements
      }
      );
    }
  }
  
  private readonly Dictionary<StringName, Pool<CombatPoolEntry>> _combatPools;

  protected override void Initialize() => _combatPools.Clear();
}
