/*
 * Holds one booster pack row as the repository reads it: the scene to instantiate, the reward pool
 * and count, price, limit, guaranteed specials count, and two lists of unlock requirement ids.
 */
using Godot;

public class BoosterPackData : IUnlock, IId
{
  public string        Id                               { get; set; }
  public string        ScenePath                        { get; set; }
  public string        RewardPoolId                     { get; set; }
  public int           RewardCount                      { get; set; }
  public int           Price                            { get; set; }
  public int           Limit                            { get; set; }
  public int           GuaranteedSpecialsCount          { get; set; }
  public string[]      UnlockRequirements               { get; set; }
  public string[]      AnyOneOfUnlockRequirements       { get; set; }
}
