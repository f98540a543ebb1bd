/*
 * Tracks the furthest week completed for each starter pack and difficulty pair, and keeps it in a
 * JSON file in the save directory. CompleteRun records a finished run and writes the file only
 * when the result beats the stored week. LoadProgress replaces the in-memory table with the file's
 * entries, and GetWeekCompletion answers 0 for pairs never recorded. The table is static, so all
 * callers share it.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using FileAccess = Godot.FileAccess;

public static class CompletionSaveData
{
  static string SaveGameDirectoryPath => StartScene.SaveGameDirectoryPath;
  public static string SaveGameFilePath => Path.Combine(SaveGameDirectoryPath, "completion.save");

  static Dictionary<(string StarterPackId, DifficultyLevel Difficulty), int> _starterPackCompletion = new Dictionary<(string StarterPackId, DifficultyLevel Difficulty), int>();

  public static int GetWeekCompletion(string starterPack, DifficultyLevel difficulty)
  {
    if (!_starterPackCompletion.TryGetValue((starterPack, difficulty), out int week))
    {
      return 0;
    }
    
    return week;
  }

  public static void CompleteRun(bool isWin)
  {
    (string starterPackId, DifficultyLevel difficulty) starterPack = (RunInfo.ChosenStarterPackId, RunInfo.DifficultyLevel);
    // A win counts the current week, and a loss counts only the week before. Losing in week 3
    // records 2, and losing in week 1 gives 0, which records nothing.
    int completedWeek = isWin ? RunInfo.Week : RunInfo.Week - 1;
    if (completedWeek == 0) return;

    // Only an improvement is stored and saved. An equal or lower week leaves both the table and
    // the file untouched.
    if (_starterPackCompletion.TryGetValue(starterPack, out int previousWeekCompletion) && previousWeekCompletion >= completedWeek) return;

    _starterPackCompletion[starterPack] = completedWeek;
    Save();
  }

  public static bool LoadProgress()
  {
    if (!SaveExists()) return false;

    // The table is cleared only after the file is known to exist, so a missing file keeps the
    // current entries.
    _starterPackCompletion.Clear();

    using FileAccess file = FileAccess.Open(SaveGameFilePath, FileAccess.ModeFlags.Read);
    String text = file.GetAsText();

    StarterPackCompletionSaveData completionSaveData = JsonSerializer.Deserialize<StarterPackCompletionSaveData>(text);

    foreach (var entry in completionSaveData.Entries)
    {
      // Add throws if the file repeats a pack and difficulty pair.
      _starterPackCompletion.Add(new (entry.StarterPack, entry.Difficulty), entry.Week);
    }

    return true;
  }

  public static void Save()
  {
    // The directory is created first, because opening a file for writing does not create missing
    // folders.
    if (!Directory.Exists(SaveGameDirectoryPath))
    {
      Directory.CreateDirectory(SaveGameDirectoryPath);
    }

    using FileAccess saveFile = FileAccess.Open(SaveGameFilePath, FileAccess.ModeFlags.Write);

    if (_starterPackCompletion != null)
    {
      StarterPackCompletionSaveData completionSaveData = new StarterPackCompletionSaveData();

      foreach (var kvp in _starterPackCompletion)
      {
        completionSaveData.Entries.Add(new StarterPackCompletionSaveData.StarterPackCompletionSaveDataEntry() { StarterPack = kvp.Key.StarterPackId, Difficulty = kvp.Key.Difficulty, Week = kvp.Value });
      }
      var jsonOptions = new JsonSerializerOptions { WriteIndented = true };
      var jsonString = JsonSerializer.Serialize(completionSaveData, jsonOptions);

      saveFile.StoreString(jsonString);
    }
  }

  static bool SaveExists()
  {
    if (!FileAccess.FileExists(SaveGameFilePath))
    {
      return false;
    }

    return true;
  }
}
