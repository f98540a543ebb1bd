/*
 * Fills an end-of-run summary screen when the node enters the tree. Labels are set from RunInfo
 * and RunInfoStats, then five helper methods add scene instances or icons to the exported
 * containers: the favorite sticker, the selected items, a card cost histogram, and sticker and
 * event counts. Every value is read once in _Ready, so stats that change afterwards are not shown.
 */
using Godot;
using System.Linq;


public partial class RunEndStats : Control
{
    /* Text */
    [Export] public Godot.Collections.Array<Label> DayAndWeek;
    [Export] public Label BattlesWon;
    [Export] public Label FavoriteFriend;
    [Export] public Label FavoriteEvent;
    [Export] public Label CardsInDeck;
    [Export] public Label StickersInDeck;
    [Export] public Label FavGenerated;
    [Export] public Label CandySpent;
    [Export] public Label CardsPlayed;
    [Export] public Label CoinsGained;
    [Export] public Label CoinsUsed;
    
    /* Containers */
    [Export] public Control FavoriteStickerContainer;
    [Export] public Control ItemBreakdownContainer;
    [Export] public Control CardCostBreakdownContainer;
    [Export] public Control StickersBreakdownContainer;
    [Export] public Control EventsBreakdownContainer;
    
    public override void _Ready()
    {
        foreach (var lbl in DayAndWeek)
        {
            // The day is RunInfo.Day modulo 7, so day 9 shows as 2 beside the week number. Every
            // label in DayAndWeek gets the same text.
            lbl.Text = Utu.Tr("TRANSITION_DAY", RunInfo.Day % 7, RunInfo.Week);
        }
        
        BattlesWon.Text = RunInfoStats.GetCardBattleWinCount().ToString();
        
        var friend = RunInfoStats.GetFavoriteFriendBattledWith();
        // A null or empty friend id shows a dash instead of being passed to translation.
        FavoriteFriend.Text = string.IsNullOrEmpty(friend) ? "-" : Utu.Tr(friend.ToString());

        var evt = RunInfoStats.GetFavoriteEvent();
        // The event id is upper-cased and prefixed to form a translation key, so "shop" becomes
        // "EVENT_SHOP".
        FavoriteEvent.Text = string.IsNullOrEmpty(evt) ? "-" : Utu.Tr("EVENT_" + evt.ToString().ToUpper());
        
        CardsInDeck.Text = RunInfoStats.GetCardsInDeck().ToString();
        StickersInDeck.Text = RunInfoStats.GetStickersInDeck().ToString();

        FavGenerated.Text = RunInfoStats.Data.FavGenerated.ToString();
        CandySpent.Text = RunInfoStats.Data.CandySpent.ToString();
        CardsPlayed.Text = RunInfoStats.Data.CardsPlayed.ToString();
        CoinsGained.Text = RunInfoStats.Data.CoinsGained.ToString();
        CoinsUsed.Text = RunInfoStats.Data.CoinsSpent.ToString();
        
        InitializeFavoriteSticker();
        InitializeItemBreakdown();
        InitializeCardCostBreakdown();
        InitializeStickerBreakdown();
        InitializeEventsBreakdown();
    }

    private void InitializeFavoriteSticker()
    {
        var favoriteStickerId = RunInfoStats.GetFavoriteSticker();
        if (string.IsNullOrEmpty(favoriteStickerId))
            return; // Nothing favorited this run
        
        var sticker = Card.CachedStickerScene.Instantiate<Sticker>();
        sticker.Initialize(favoriteStickerId, Sticker.Effect.None);
        sticker.IsOwnedByPlayer = true;
        sticker.SetEditMode(false);
        
        // Size sticker to scene
        var textureSize = sticker.Texture.Texture.GetSize();
        sticker.CustomMinimumSize = textureSize;
        sticker.Size = textureSize;
        sticker.PivotOffset  = textureSize / 2;
        
        FavoriteStickerContainer.AddChild(sticker);
    }

    private void InitializeItemBreakdown()
    {
        foreach (var itemId in RunInfo.SelectedItemIds)
        {
            // One icon per selected item id, in the order of SelectedItemIds, so a repeated id
            // gives a repeated icon.
            ItemBreakdownContainer.AddChild(GameDb.ItemsRepository.CreateIcon(itemId));
        }
    }

    private void InitializeCardCostBreakdown()
    {
        var packedScene = GD.Load<PackedScene>("res://Core/RunEndScreen/CardCostColumn.tscn");
        var dict = RunInfoStats.GetCardCostBreakdown();
        // LINQ Max throws InvalidOperationException on an empty sequence, so this needs the
        // breakdown to have at least one entry.
        var maxValue = dict.Max(kvp => (float) kvp.Value);
        // Columns are added from the highest cost key down to the lowest.
        foreach (var kvp in dict.OrderByDescending(kvp => kvp.Key))
        {
            var instance = packedScene.Instantiate<CardCostColumn>();
            // Heights are relative to the tallest column: counts 2, 4 and 8 give 0.25, 0.5 and
            // 1.0. If every count is zero, each column gets full height.
            var normalizedHeight = maxValue > 0 ? (kvp.Value / maxValue) : 1.0f;
            instance.Initialize(kvp.Key, kvp.Value, normalizedHeight);
            CardCostBreakdownContainer.AddChild(instance);
        }
    }

    private void InitializeStickerBreakdown()
    {
        var packedScene = GD.Load<PackedScene>("res://Core/RunEndScreen/StickerRow.tscn");
        // Rows are ordered by count, with the most-used first. The key is a pair whose two parts
        // are passed separately to the row.
        foreach (var kvp in RunInfoStats.GetStickerBreakdown().OrderByDescending(kvp => kvp.Value))
        {
            var instance = packedScene.Instantiate<StickerRow>();
            instance.Initialize(kvp.Key.Item1, kvp.Key.Item2, kvp.Value);
            StickersBreakdownContainer.AddChild(instance);
        }
    }

    private void InitializeEventsBreakdown()
    {
        var packedScene = GD.Load<PackedScene>("res://Core/ScheduleSelection/ScheduleEvent_Icon.tscn");
        foreach (var kvp in RunInfoStats.GetEventBreakdown().OrderByDescending(kvp => kvp.Value))
        {
            // Each event key is looked up to get its texture path and tooltip key. The texture is
            // loaded anew for every row.
            var data = GameDb.EventTypeRepository.GetEventType(kvp.Key);
            var instance = packedScene.Instantiate<ScheduleEvent_Icon>();
            instance.TextureRect.Texture = GD.Load<Texture2D>(data.EventTexturePath);
            instance.TextureRect.TooltipText = Utu.Tr(data.EventTooltip);
            instance.Quantity.Text = kvp.Value.ToString();
            EventsBreakdownContainer.AddChild(instance);
        }
    }
}
