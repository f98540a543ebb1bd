/*
 * Reads the run schedule as an ordered list of events, each with a chance and a day number, and
 * answers length and index queries about it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

public class CoreLoopRepository : CSVReader
{
  public struct CoreLoopSection
  {
    public string EventId;
    public int Chance0100;
    public int Day;
    /// <summary>
    /// Days 0 to 6 are week 1, and day 7 starts week 2. For example, day 13 gives floor(13/7)+1 =
    /// 2.
    /// </summary>
    public int Week => Godot.Mathf.FloorToInt(Day / 7f) + 1;
  }

  readonly List<CoreLoopSection> _coreLoop;
  
  public CoreLoopRepository()
  {
    _coreLoop = new List<CoreLoopSection>();
  }

  /// <summary>
  /// Max throws on an empty schedule.
  /// </summary>
  public int GetTotalWeeks() => _coreLoop.Max(w => w.Week);

  public IEnumerable<CoreLoopSection> GetCoreLoop() => _coreLoop;

  public CoreLoopSection GetCoreLoopSection(int index)
  {
    if (index >= _coreLoop.Count || index < 0) throw new Exception($"Index '{index}' out of range");

    return _coreLoop[index];
  }

  public int GetCoreLoopLength
  {
    get
    {
      // Counts the entries in unlocked weeks. The entry at length-1 is the last counted one only
      // when rows are ordered by day. If that entry is a craft event it is left out. When nothing
      // is counted, index -1 throws.
      int length = _coreLoop.Count(loop => loop.Week <= Achievements.GetUnlockedWeek());

      var lastEvent = GetCoreLoopSection(length - 1);
      if (GameDb.EventsRepository.GetEventData(lastEvent.EventId).EventTypeId == EventTypes.Craft) return length - 1;
      return length;
    }
  }
  
  protected override void ReadLine(string[] line)
  {
    if (line.Length < 3)
    {
      Godot.GD.Print("CoreLoopRepository: invalid line '" + string.Join(",", line) + "'");
      return;
    }

    _coreLoop.Add(new CoreLoopSection()
    {
      EventId = line[0],
      Chance0100 = int.Parse(line[1]),
      Day = int.Parse(line[2]),
    });
  }

  protected override void Initialize() => _coreLoop.Clear();
}
