/*
 * Maps card base ids to scene paths read from two-column CSV rows, and loads those scenes on
 * demand. GetScene loads a scene the first time its id is requested and keeps it in a per-instance
 * cache, which PreloadScenes fills for every id while timing the work. The random pickers and the
 * sort value depend on the order in which the dictionary enumerates its ids.
 */
using Godot;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public class CardBaseRepository : CSVReader
{
  private readonly Dictionary<StringName, string> _cardBases;
  private readonly Dictionary<StringName, PackedScene> _preloadedScenes;

  public CardBaseRepository()
  {
    _cardBases = new Dictionary<StringName, string>();
    _preloadedScenes = new Dictionary<StringName, PackedScene>();
  }

  public void PreloadScenes()
  {
    var stopwatch = Stopwatch.StartNew();
    foreach (var item in _cardBases)
    {
      GetScene(item.Key);
    }
    GD.Print($"Preloading card base scenes took {stopwatch.ElapsedMilliseconds}ms");
  }

  public string GetCardBaseId(string scenePath)
  {
    // A linear reverse lookup by path. First throws InvalidOperationException if no base has that
    // path.
    return _cardBases.First(kvp => kvp.Value == scenePath).Key;
  }

  public PackedScene GetScene(StringName cardBaseId)
  {
    // On a cache miss the scene is loaded from its path and stored, so each base is loaded at most
    // once per repository.
    if (!_preloadedScenes.TryGetValue(cardBaseId, out var cachedScene))
    {
      cachedScene = GD.Load<PackedScene>(_cardBases[cardBaseId]);
      
      _preloadedScenes.Add(cardBaseId, cachedScene!);
    }
 
    return cachedScene;
  }

  public string GetSceneName(StringName cardBaseId)
  {
    return _cardBases[cardBaseId];
  }

  public PackedScene GetRandomCardBaseScene()
  {
    // RandiRange includes both ends, so 0..Count-1 covers every index. The draw uses the shared
    // run RNG.
    return GetScene(_cardBases.Keys.ElementAt(RunInfo.RNG.RandiRange(0, _cardBases.Count - 1)));
  }

  public string GetRandomCardBaseId()
  {
    return _cardBases.Keys.ElementAt(RunInfo.RNG.RandiRange(0, _cardBases.Count - 1));
  }

  public int CardColorSortValue(string cardColor)
  {
    // Starts at the id count and decreases once per id before the match. With ids [red, blue,
    // green], "red" gives 3, "green" gives 1 and an unknown color gives 0.
    int sorter = _cardBases.Keys.Count;
    foreach (StringName cardBaseId in _cardBases.Keys)
    {
      if (cardBaseId == cardColor) break;
      sorter--;
    }

    return sorter;
  }

  protected override void ReadLine(string[] line)
  {
    if (line.Length < 2)
    {
      GD.Print("CardBaseRepository: invalid line '" + string.Join(",", line) + "'");
      return;
    }

    string id = line[0];
    string scenePath = line[1];

    // Add throws on a duplicate id.
    _cardBases.Add(id, scenePath);
  }

  protected override void Initialize() => _cardBases.Clear();
}
