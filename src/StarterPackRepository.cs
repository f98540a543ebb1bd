/*
 * Loads starter pack definitions from CSV rows into immutable StarterPackData objects keyed by
 * pack id. It answers which packs exist, in the order their rows were read, and which packs a set
 * of newly earned achievements unlocks. Each pack carries two requirement lists read from
 * semicolon-separated columns, which IsUnlocked and GetNewUnlockedStarterPacks check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

/// <summary>
/// Read-only after construction. Id, ItemId and DeckId must be non-null or the constructor throws
/// ArgumentNullException; the other values are stored as given.
/// </summary>
public class StarterPackData : IUnlock
{
    public string Id { get; }
    public string ItemId { get; }
    public string DeckId { get; }
    public int Coins { get; }
    public string[] UnlockRequirements { get; }
    public string[] AnyOneOfUnlockRequirements { get; }
    public string IconScene { get; }
    public string DescriptionText { get; }
    public string Row1Text { get; }
    public string Row2Text { get; }
    public string Row3Text { get; }
    public string Row4Text { get; }
    public int Order { get; }

    public StarterPackData(string id, string itemId, string deckId, int coins, string[] unlockRequirements, string[] anyOneOfUnlockRequirements, string iconScene, int order, string descriptionText, string row1Text, string row2Text, string row3Text, string row4Text)
    {
        Id = id ?? throw new ArgumentNullException(nameof(id));
        ItemId = itemId ?? throw new ArgumentNullException(nameof(itemId));
        DeckId = deckId ?? throw new ArgumentNullException(nameof(deckId));
        Coins = coins;
        UnlockRequirements = unlockRequirements;
        AnyOneOfUnlockRequirements = anyOneOfUnlockRequirements;
        IconScene = iconScene;
        Order = order;
        DescriptionText = descriptionText;
        Row1Text = row1Text;
        Row2Text = row2Text;
        Row3Text = row3Text;
        Row4Text = row4Text;
    }
}

public class StarterPackRepository : CSVReader
{
    private readonly Dictionary<StringName, StarterPackData> _starterPacks;

    public StarterPackRepository()
    {
        _starterPacks = new Dictionary<StringName, StarterPackData>();
    }

    /// <summary>
    /// Sorted by Order, which ReadLine sets from the insertion count, so packs come back in the
    /// order their rows were read.
    /// </summary>
    public IEnumerable<StarterPackData> GetAllStarterPacks() => _starterPacks.Values.OrderBy(x => x.Order);

    /// <summary>
    /// When newAchievements is null, this returns every pack that is already unlocked. Otherwise it
    /// returns a pack when all of one of its non-empty requirement lists is inside newAchievements.
    /// </summary>
    public IEnumerable<StarterPackData> GetNewUnlockedStarterPacks(string[] newAchievements = null)
    {
        foreach (StarterPackData starterPack in _starterPacks.Values)
        {
            // A null list asks for every currently unlocked pack, decided by IsUnlocked rather
            // than by the requirement lists.
            if (newAchievements == null)
            {
                if(starterPack.IsUnlocked())
                    yield return starterPack;

                continue;
            }
            
            // The lists are never null after ReadLine. An empty list unlocks nothing, so a pack
            // with no requirements is never new.
            if (starterPack.UnlockRequirements.Any())
            {
                bool all = true;
                foreach (string unlockRequirement in starterPack.UnlockRequirements)
                {
                    if (!newAchievements.Contains(unlockRequirement))
                    {
                        all = false; //not all fulfilled
                        break;
                    }
                }

                // A pack whose every UnlockRequirements entry is in newAchievements is yielded
                // here, and the continue keeps the check below from yielding it a second time.
                if (all)
                {
                    yield return starterPack;
                    continue;
                }
            }

            // Packs the first list did not yield are tested against AnyOneOfUnlockRequirements
            // with the same every-entry check.
            if (starterPack.AnyOneOfUnlockRequirements.Any())
            {
                bool all = true;
                foreach (string unlockRequirement in starterPack.AnyOneOfUnlockRequirements)
                {
                    if (!newAchievements.Contains(unlockRequirement))
                    {
                        all = false; //not all fulfilled
                        break;
                    }
                }

                if (all)
                {
                    yield return starterPack;
                    continue;
                }
            }
        }
    }

    public StarterPackData GetStarterPackData(StringName id)
    {
        // An unknown id throws KeyNotFoundException.
        return _starterPacks[id];
    }


    protected override void ReadLine(string[] line)
    {
        // Columns 0 to 6 are required: id, item id, deck id, coins, requirement list, any-one-of
        // list and icon scene. Shorter rows are logged and skipped.
        if (line.Length < 7)
        {
            GD.Print("StarterPackRepository: invalid line '" + string.Join(",", line) + "'");
            return;
        }

        var assetName = line[0];
    
        string itemId = line[1];
        string deckId = line[2];
        int coins = int.Parse(line[3]);
        // Splitting on ';' and dropping empty parts turns 'a;;b;' into [a, b] and an empty column
        // into an empty array, never null.
        string[] unlockRequirements = line[4].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray();
        string[] anyOneOfUnlockRequirements = line[5].Split(";").Where(e => !string.IsNullOrEmpty(e)).ToArray();
        string iconScene = line[6];
        // The description and the four row texts are optional trailing columns and default to
        // empty strings.
        string descriptionText = line.Length > 7 ? line[7] : string.Empty;
        string row1Text = line.Length > 8 ? line[8] : string.Empty;
        string row2Text = line.Length > 9 ? line[9] : string.Empty;
        string row3Text = line.Length > 10 ? line[10] : string.Empty;
        string row4Text = line.Length > 11 ? line[11] : string.Empty;

        // Order is the number of packs already stored, so new ids get 0, 1, 2 in row order; a
        // repeated id replaces the earlier pack and takes the current count as its Order.
        _starterPacks[assetName] = new StarterPackData(assetName, itemId, deckId, coins, unlockRequirements, anyOneOfUnlockRequirements, iconScene, _starterPacks.Count, descriptionText, row1Text, row2Text, row3Text, row4Text);
    }

 
    /// <summary>
    /// Empties the dictionary; packs are added back only through ReadLine.
    /// </summary>
    protected override void Initialize()
    {
        _starterPacks.Clear();
    }

   
}
