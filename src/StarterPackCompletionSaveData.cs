/*
 * The JSON shape of the completion file: a list of entries, each holding a starter pack, a
 * difficulty and a completed week.
 */
using System.Collections.Generic;

public class StarterPackCompletionSaveData
{
  public List<StarterPackCompletionSaveDataEntry> Entries { get; set; } = new List<StarterPackCompletionSaveDataEntry>();

  public class StarterPackCompletionSaveDataEntry
  {
    public string   StarterPack { get; set; }
    public DifficultyLevel Difficulty { get; set; }
    public int      Week { get; set; }
  }
}
