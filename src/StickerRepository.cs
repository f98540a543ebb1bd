/*
 * Reads sticker definitions from CSV rows into a dictionary keyed by sticker id, then answers
 * lookups and enabled/unlocked filters, loads textures and builds effect resources by reflection.
 * Texture paths come from each row's TexturePath with a suffix inserted before the extension.
 * PreloadTextures caches both textures of every enabled sticker, so later texture requests skip
 * the loader. Separately, a static set of discovered sticker keys, shared by all instances,
 * records which stickers and effect variants have been seen. Load must create that set before
 * SetDiscovered or IsDiscovered run, and Save writes it back as JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Godot;
using Steamworks;

public class StickerRepository : CSVReader
{

    /// <summary>
    /// Filled by ReadLine and also holds disabled rows, so every query meant to ignore them filters
    /// on Enabled.
    /// </summary>
    private readonly Dictionary<StringName, StickerData> _stickers;
    /// <summary>
    /// Filled only by PreloadTextures and only for enabled stickers, so texture requests for
    /// disabled stickers still go to the loader.
    /// </summary>
    private readonly Dictionary<StringName, Preloads> _preloads;
    /// <summary>
    /// Static, so all repository instances share one set, and it stays null until Load creates it.
    /// Keys are the sticker id alone or followed by " (Holo)" or " (Gold)".
    /// </summary>
    private static HashSet<string> _discoveredStickers;

    private static string SaveGameDirectoryPath => StartScene.SaveGameDirectoryPath;
    
    private static string DiscoveredSavePath => Path.Combine(SaveGameDirectoryPath, "discovered.save");

    public StickerRepository()
    {
        _stickers = new System.Collections.Generic.Dictionary<StringName, StickerData>();
        _preloads = new System.Collections.Generic.Dictionary<StringName, Preloads>();
    }

    /// <summary>
    /// Needs the CSV rows already read, and can run only once, because Add throws for a key already
    /// cached. Both GetTexture and GetShadowTexture still miss the cache here, since the entry is
    /// added only after both textures are fetched.
    /// </summary>
    public void PreloadTextures()
    {
        var stopwatch = Stopwatch.StartNew();
        
        foreach (var entry in _stickers)
        {
            if(!entry.Value.Enabled)
            {
                continue;
            }
            
            _preloads.Add(entry.Key, new Preloads
            {
                Texture = GetTexture(entry.Key),
                ShadowTexture = GetShadowTexture(entry.Key),
            });
            
        }
        
        GD.Print($"It took {stopwatch.ElapsedMilliseconds}ms to preload all sticker textures");
    }
    
    public class StickerData : IUnlock, IId
    {
        public string Id => StickerId;
        
        public string StickerId { get; set; }
        public string[] Categories { get; set; }
        
        public StickerRarity Rarity { get; set; }
        public bool Enabled { get; set; }
        public bool VisibleInCollections { get; set; }
        public bool CanBeGolden { get; set; }
        public string[] UnlockRequirements { get; set; }
        public string[] AnyOneOfUnlockRequirements { get; set; }
        public string ScriptType { get; set; }
        public string TexturePath { get; set; }
        public int Cost { get; set; }
        public string[] Tags { get; set; }
        public string[] Parameters { get; set; }
    }

    public Texture2D GetTexture(StringName stickerId)
    {
        if (_preloads.TryGetValue(stickerId, out var preloaded))
        {
            return preloaded.Texture;
        }

        var path = _stickers[stickerId].TexturePath;
        var pathWithTexture = path.Insert(path.Length - 4, "_Texture");
        // A null load result or any exception falls back to the shared placeholder texture, so
        // callers never get null from this path.
        try
        {
            return GD.Load<Texture2D>(pathWithTexture) ??
                   GD.Load<Texture2D>("res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
        }
        catch (Exception e)
        {
            GD.PrintErr(e);
            return GD.Load<Texture2D>("res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
        }
    }

    /// <summary>
    /// Returns exactly what GetTexture returns; no separate outline image is loaded.
    /// </summary>
    public Texture2D GetOutlineTexture(StringName stickerId)
    {
        return GetTexture(stickerId);
    }

    public Texture2D GetShadowTexture(StringName stickerId)
    {
        if (_preloads.TryGetValue(stickerId, out var preloaded))
        {
            return preloaded.ShadowTexture;
        }

        var path = _stickers[stickerId].TexturePath;
        // Same rule with "_Shadow_Texture", so "Foo.png" becomes "Foo_Shadow_Texture.png". Unlike
        // GetTexture there is no placeholder or catch, so a missing file yields whatever GD.Load
        // gives back.
        var pathWithShadow = path.Insert(path.Length - 4, "_Shadow_Texture");
        return GD.Load<Texture2D>(pathWithShadow);
    }

    /// <summary>
    /// Throws for an unknown id instead of returning false, so callers must pass ids that came from
    /// the CSV.
    /// </summary>
    public bool IsStickerEnabled(StringName stickerId)
    {
        if (!_stickers.TryGetValue(stickerId, out var data))
        {
            throw new Exception($"Failed to acquire {stickerId}");
        }

        return data.Enabled;
    }

    public StickerData GetSticker(StringName stickerId)
    {
        if (!_stickers.TryGetValue(stickerId, out var data))
        {
            throw new Exception($"Failed to acquire {stickerId}");
        }

        return data;
    }

    /// <summary>
    /// Lazily yields every sticker that passes IsUnlocked, including disabled ones.
    /// </summary>
    public IEnumerable<StickerData> GetUnlockedStickers()
    {
        foreach (var sticker in _stickers.Values)
        {
            if (sticker.IsUnlocked())
            {
                yield return sticker;
            }
        }
    }

    /// <summary>
    /// Unlike GetUnlockedStickers, disabled stickers are skipped here, and newAchievements is
    /// passed on to the unlock check. A sticker with no requirement at all is never new.
    /// </summary>
    public IEnumerable<StickerData> GetNewUnlockedStickers(string[] newAchievements = null)
    {
        foreach (var sticker in _stickers.Values)
        {
            // ReadLine drops empty pieces from both requirement columns, so a blank column gives
            // an empty array and Any() is false for it.
            if (!sticker.Enabled || !sticker.IsUnlocked(newAchievements: newAchievements)
                || (!sticker.UnlockRequirements.Any() && !sticker.AnyOneOfUnlockRequirements.Any()))
            {
                continue;
            }
            
            yield return sticker;
        }
    }

    public StickerData GetRandom()
    {
        var all = GetAllUnlocked().ToList();
        // Picks from enabled, unlocked stickers only, asking the shared run RNG for an index from
        // 0 to Count - 1.
        return all[RunInfo.RNG.RandiRange(0, all.Count - 1)];
    }

    public IEnumerable<StickerData> GetAllEnabled()
    {
        return _stickers.Where(s => s.Value.Enabled)
            .Select(e => e.Value);
    }

    public IEnumerable<StickerData> GetAllUnlocked()
    {
        // Unlike GetUnlockedStickers this also requires Enabled, and the property pattern also
        // skips null values.
        return _stickers.Where(s => s.Value is { Enabled: true } && s.Value.IsUnlocked())
            .Select(e => e.Value);
    }

    public StickerEffectResource CreateResource(StringName stickerId, Sticker.Effect stickerEffect)
    {
        // The class named in the sticker's ScriptType column is looked up in this class's own
        // assembly, so the column must hold the full type name, including any namespace.
        var assembly = Assembly.GetAssembly(GetType());
        if (assembly == null)
        {
            throw new Exception("Failed to get assembly");
        }

        var scriptType = _stickers[stickerId].ScriptType;
        var type = assembly.GetType(scriptType) ?? throw new Exception($"Failed to find type: '{scriptType}'");

        // Needs a public parameterless constructor. The cast throws InvalidCastException if the
        // type does not derive from StickerEffectResource.
        var instance = (StickerEffectResource)Activator.CreateInstance(type);
        if (instance == null)
        {
            throw new Exception($"Failed to create instance of '{type}'");
        }

        // Id and effect reach the instance through Initialize because Activator built it with no
        // arguments.
        instance.Initialize(stickerId, stickerEffect);

        return instance;
    }

    protected override void ReadLine(string[] line)
    {
        // Rows with fewer than ten fields are logged and skipped.
        if (line.Length < 10)
        {
            GD.Print("StickerRepository: invalid line '" + string.Join(",", line) + "'");
            return;
        }

        var parameters = new System.Collections.Generic.List<string>();
        // Every field from index 12 onward becomes a parameter, kept in column order.
        for (var i = 12; i < line.Length; i++)
        {
            if (line.TryGetValue(i, out var parameter))
            {
                parameters.Add(parameter);
            }
        }

        // Enum.Parse needs the exact StickerRarity name, and bool.Parse accepts only "true" or
        // "false" in any case. Other text throws FormatException out of ReadLine. Categories and
        // Tags keep empty pieces from Split, while the requirement columns drop them.
        var data = new StickerData
        {
            StickerId = line[0],
            Categories = line[1].Split(';'),
            Rarity = Enum.Parse<StickerRarity>(line[2]),
            Enabled = bool.Parse(line[3]),
            VisibleInCollections = bool.Parse(line[4]),
            CanBeGolden = bool.Parse(line[5]),
            UnlockRequirements = line[6].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            AnyOneOfUnlockRequirements = line[7].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray(),
            ScriptType = line[8],
            TexturePath = line[9],
            Cost = int.Parse(line[10]),
            Tags = line[11].Split(';'),
            Parameters = parameters.ToArray()
        };
        
        // Add throws ArgumentException on a repeated sticker id, so ids must be unique across the
        // file.
        _stickers.Add(data.StickerId, data);
    }

    protected override void Initialize()
    {
        // Clears only the sticker table; the preload cache and discovered set are left as they
        // are.
        _stickers.Clear();
    }

    public void SetDiscovered(StringName stickerId, Sticker.Effect effect)
    {
        // Negative and Aberrant variants are never recorded.
        if (effect is Sticker.Effect.Negative or Sticker.Effect.Aberrant)
        {
            return;
        }

        // Builds the key format that IsDiscovered and HasDiscoveredAllDinosaurEggs read back, e.g.
        // "TRexEgg (Holo)". Only None, Holographic and Gold have arms.
        var eggId = effect switch
        {
            Sticker.Effect.None => $"{stickerId}",
            Sticker.Effect.Holographic => $"{stickerId} (Holo)",
            Sticker.Effect.Gold => $"{stickerId} (Gold)"
        };

        // HashSet.Add returns false for a key already present, so the message prints only on first
        // discovery.
        if (_discoveredStickers.Add(eggId))
        {
            GD.Print($"Discovered sticker '{stickerId}'");   
        }
        
        // Checked on every call, so once all eggs are found, Progress runs again on each later
        // discovery.
        if (HasDiscoveredAllDinosaurEggs())
        {
            Achievement.DiscoverAllDinosaurEggs.Progress();
        }
    }

    private bool HasDiscoveredAllDinosaurEggs()
    {
        var hasAllStickers = true;
        
        foreach (var stickerId in GetAllDinosaurEggStickerIds())
        {
            // An egg counts when its plain or holographic key is present; a gold discovery alone
            // does not count.
            if (!_discoveredStickers.Contains(stickerId) && !_discoveredStickers.Contains(stickerId + " (Holo)"))
            {
                hasAllStickers = false;
                break;
            }
        }

        return hasAllStickers;
    }

    private IEnumerable<string> GetAllDinosaurEggStickerIds()
    {
        return new[]
        {
            "TRexEgg",
            "DinosaurEgg",
            "SpinosaurusEgg",
            "BrontosaurusEgg",
            "ParasaurolophusEgg",
            "RaptorEgg",
            "TriceratopsEgg",
            "PterodactylusEgg",
            "DodoEgg",
            "StegosaurEgg"
        };
    }

    public bool IsDiscovered(StringName stickerId, Sticker.Effect effect)
    {
        if (effect is Sticker.Effect.Negative or Sticker.Effect.Aberrant)
        {
            return false;
        }

        // Mirrors the key format written by SetDiscovered: a bare id for None, else the id, a
        // space and "(Holo)" or "(Gold)".
        if (effect == Sticker.Effect.None)
        {
            return _discoveredStickers.Contains($"{stickerId}");
        }

        var effectString = effect switch
        {
            Sticker.Effect.Holographic => "(Holo)",
            Sticker.Effect.Gold => "(Gold)"
        };
        
        return _discoveredStickers.Contains($"{stickerId} {effectString}");
    }

    public void Save()
    {
        // Creates the save folder first so the write open has a directory to create the file in.
        if (!Directory.Exists(SaveGameDirectoryPath))
        {
            Directory.CreateDirectory(SaveGameDirectoryPath);
        }

        // The set is written as a JSON array of key strings.
        var jsonString = JsonSerializer.Serialize(_discoveredStickers);

        using var file = Godot.FileAccess.Open(DiscoveredSavePath, Godot.FileAccess.ModeFlags.Write);
        file.StoreString(jsonString);
    }

    public void Load()
    {
        // Because the field is static, loading happens once per process, and every later call
        // returns at once.
        if (_discoveredStickers != null)
        {
            return;
        }

        if (!File.Exists(DiscoveredSavePath))
        {
            // With no save file, an empty set is created only when the Steam client is valid and
            // an account id is available; otherwise the set stays null.
            if (SteamClient.IsValid && !string.IsNullOrEmpty(SteamManager.GetSteamAccountId()) &&
                _discoveredStickers == null)
            {
                _discoveredStickers = new System.Collections.Generic.HashSet<string>();
            }
            
            return;
        }

        if (_discoveredStickers == null)
        {
            // The empty set goes in before reading, so if opening or parsing throws, the caught
            // error leaves an empty set rather than null.
            _discoveredStickers = new System.Collections.Generic.HashSet<string>();
        }
        
        try
        {
            using var file = Godot.FileAccess.Open(DiscoveredSavePath, Godot.FileAccess.ModeFlags.Read);
            _discoveredStickers = JsonSerializer.Deserialize<System.Collections.Generic.HashSet<string>>(file.GetAsText());
        }
        catch (Exception e)
        {
            GD.PrintErr(e);
        }
    }

    /// <summary>
    /// Pairs the main and shadow textures of one sticker for the preload cache.
    /// </summary>
    public struct Preloads
    {
        public Texture2D Texture;
        public Texture2D ShadowTexture;
    }

}
