using Godot;
using System.Diagnostics;

public static class GameDb
{
    public static StickerRepository StickerRepository { get; private set; }
    public static CounterRepository CounterRepository { get; private set; }
    public static CardBaseRepository CardBaseRepository { get; private set; }
    public static ItemsRepository ItemsRepository { get; private set; }
    public static OpponentRepository OpponentRepository { get; private set; }
    public static DeckRepository DeckRepository { get; private set; }
    public static StarterPackRepository StarterPackRepository { get; private set; }
    public static CombatPoolRepository CombatPoolRepository { get; private set; }
    public static CoreLoopRepository CoreLoopRepository { get; private set; }
    public static EventsRepository EventsRepository { get; private set; }
    public static EventTypeRepository EventTypeRepository { get; private set; }
    public static RewardPoolRepository RewardPoolRepository { get; private set; }
    /// <summary>
    /// Both type-holder properties stay null until the end of Initialize.
    /// </summary>
    public static RewardTypes RewardTypes { get; private set; }
    public static EventTypes EventTypes { get; private set; }
    public static ScheduleSelectionPoolRepository ScheduleSelectionPoolRepository { get; private set; }
    public static TutorialCheckpointRepository TutorialCheckpointRepository { get; private set; }
    public static GeneralRulesRepository Rules { get; private set; }
    public static DialogueEventsRepository DialogueEventsRepository { get; private set; }
    public static DialogueRepository DialogueRepository { get; private set; }
    public static BoosterPackRepository BoosterPackRepository { get; private set; }
    public static StoryEventPoolRepository StoryEventPoolRepository { get; private set; }
    public static StorySelectionRepository StorySelectionRepository { get; private set; }

    public static void Initialize()
    {
        // The static run difficulty is set to Hard before any file is read.
        RunInfo.DifficultyLevel = DifficultyLevel.Hard; 
        var sw = Stopwatch.StartNew();
        // Read returns the filled repository, so each assignment stores a ready table; the sticker
        // table then gets an extra Load step.
        StickerRepository = new StickerRepository().Read("res://Content/Stickers.dat");
        StickerRepository.Load();
        CounterRepository = new CounterRepository().Read("res://Content/Counters.dat");
        CardBaseRepository = new CardBaseRepository().Read("res://Content/CardBases.dat");
        ItemsRepository = new ItemsRepository().Read("res://Content/Items.dat");
        OpponentRepository = new OpponentRepository().Read("res://Content/Opponents.dat");
        DeckRepository = new DeckRepository().Read("res://Content/Decks.dat");
        StarterPackRepository = new StarterPackRepository().Read("res://Content/StarterPacks.dat");
        CombatPoolRepository = new CombatPoolRepository().Read("res://Content/CombatPools.dat");
        CoreLoopRepository = new CoreLoopRepository().Read("res://Content/CoreLoop.dat");
        EventsRepository = new EventsRepository().Read("res://Content/Events.dat");
        EventTypeRepository = new EventTypeRepository().Read("res://Content/EventTypes.dat");
        BoosterPackRepository = new BoosterPackRepository().Read("res://Content/BoosterPacks.dat");
        RewardPoolRepository = new RewardPoolRepository().Read("res://Content/RewardPools.dat");
        ScheduleSelectionPoolRepository = new ScheduleSelectionPoolRepository().Read("res://Content/ScheduleSelectionPools.dat");
        TutorialCheckpointRepository = new TutorialCheckpointRepository().Read("res://Content/TutorialCheckpoints.dat");
        Rules = new GeneralRulesRepository().Read("res://Content/GeneralRules.dat");
        DialogueEventsRepository = new DialogueEventsRepository().Read("res://Content/DialogueEvents.dat");
        DialogueRepository = new DialogueRepository().Read("res://Content/Dialogues.dat");
        StoryEventPoolRepository = new StoryEventPoolRepository().Read("res://Content/StoryEventPools.dat");
        StorySelectionRepository = new StorySelectionRepository().Read("res://Content/StorySelections.dat");
        
        // This must follow the GeneralRules read, because InitValues parses the raw key/value
        // pairs that read stored. A missing key throws here.
        Rules.InitValues();
        RewardTypes = new RewardTypes();
        // EventTypes has only static fields, so this instance just gives the property a non-null
        // value.
        EventTypes = new EventTypes();
        
        GD.Print($"Reading csv files took: {sw.ElapsedMilliseconds}ms");
    }
}
