/*
 * Shows a paged sticker album with a preview card for whichever sticker the pointer is over.
 * _Ready builds or re-sorts a static list of sticker and effect pairs, wires the buttons, creates
 * a preview card and renders the current spread. Page buttons move _page and re-render, hover
 * events fill or empty the preview card, and Back raises EventCompleted. ShowAll replaces the list
 * with every enabled sticker and draws each one as discovered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Range = System.Range;

public partial class Collections : Control, IEvent, IView
{
    [Export] public int StickersOnOnePage = 9;

    private static PackedScene _stickerContainerScene;
    /// <summary>
    /// Static, so it is shared by every instance and survives between openings. Each sticker takes
    /// three consecutive entries (None, Holographic, Gold). With 9 per page, one spread of 18 slots
    /// holds six stickers.
    /// </summary>
    private static List<(StringName, Sticker.Effect)> _allStickers;

    
    [Export] public Control LeftPageContainer;
    [Export] public Control RightPageContainer;
    [Export] public Button ButtonLeft;
    [Export] public Button ButtonRight;
    [Export] public BackButton BackButton;
    [Export] public CheckBox HoloToggle;
    [Export] public Control HoloLock;
    [Export] public Control CardContainer;
    
    private int _page;
    private Card _card;

    /// <summary>
    /// With an empty list this is -1.
    /// </summary>
    public int MaxIndex => _allStickers.Count - 1;
    
    public override void _Ready()
    {
        _stickerContainerScene ??= GD.Load<PackedScene>("res://Core/Collections/Collections_StickerContainer.tscn");

        // The first instance builds the list. Later instances only re-sort it, so stickers
        // discovered since then move ahead. OrderByDescending on a bool puts true first and is
        // stable, so order within each group is kept.
        if (_allStickers == null)
        {
            _allStickers = new List<(StringName, Sticker.Effect)>();
            var repo = GameDb.StickerRepository;
            var visible = repo.GetAllEnabled().Where(s => s.VisibleInCollections);
            var sortedVisible = visible.OrderByDescending(s =>
                repo.IsDiscovered(s.StickerId, Sticker.Effect.None) ||
                repo.IsDiscovered(s.StickerId, Sticker.Effect.Holographic) ||
                repo.IsDiscovered(s.StickerId, Sticker.Effect.Gold));
            foreach (var data in sortedVisible)
            {
                _allStickers.Add((data.StickerId, Sticker.Effect.None));
                _allStickers.Add((data.StickerId, Sticker.Effect.Holographic));
                _allStickers.Add((data.StickerId, Sticker.Effect.Gold));
            }
        }
        else
        {
            // This re-sorts whatever the list holds, including entries that ShowAll put there. It
            // is not rebuilt from the visible-only filter.
            _allStickers = _allStickers
                .OrderByDescending(s =>
                    GameDb.StickerRepository.IsDiscovered(s.Item1, Sticker.Effect.None) ||
                    GameDb.StickerRepository.IsDiscovered(s.Item1, Sticker.Effect.Holographic) ||
                    GameDb.StickerRepository.IsDiscovered(s.Item1, Sticker.Effect.Gold)).ToList();
        }
        
        BackButton.Pressed += OnBackButton;
        ButtonLeft.Pressed += OnLeft;
        ButtonRight.Pressed += OnRight;

        // Input is disabled so the card works only as a display for the hovered sticker.
        _card = CardFactory.CreateCardBase();
        CardContainer.AddChild(_card);
        _card.SetInputEnabled(false);
        
        UpdatePages();
    }

    private void OnHoverStart(Sticker sticker)
    {
        // AllowRefreshing is switched on only around the refresh and reorder, then switched off
        // again. ClearCard follows the same pattern.
        _card.AddSticker(sticker.StickerId, sticker.StickerEffect, shouldMove: true);
        _card.AllowRefreshing = true;
        _card.RefreshCardEffects();
        _card.ReorderStickersForVisibility();
        _card.AllowRefreshing = false;
    }

    private void OnHoverEnd(Sticker sticker)
    {
        ClearCard();
    }

    private void ClearCard()
    {
        _card.AllowRefreshing = true;
        _card.RemoveAllStickers();
        _card.RefreshCardEffects();
        _card.ReorderStickersForVisibility();
        _card.AllowRefreshing = false;
    }

    private void OnToggleHolo()
    {
        _page = 0;
        UpdatePages();
    }
    
    private void OnBackButton()
    {
        EventCompleted?.Invoke();
    }

    /// <summary>
    /// A page number covers two sides, so the spread begins at _page * StickersOnOnePage * 2.
    /// </summary>
    private void OnRight()
    {
        if (_page * StickersOnOnePage * 2 >= MaxIndex) return;
        _page++;
        UpdatePages();
        ClearCard();
    }

    private void OnLeft()
    {
        if (_page == 0) return;
        _page--;
        UpdatePages();
        ClearCard();
    }
    
    private void UpdatePages()
    {
        var index = _page * StickersOnOnePage * 2;
        // The button is disabled when the next spread would start at or past MaxIndex. Example: 12
        // stickers give 36 entries, so MaxIndex is 35. On page 1, 18 + 18 = 36 >= 35, so Right is
        // disabled and that spread shows entries 18 to 35.
        ButtonRight.Disabled = index + StickersOnOnePage * 2 >= MaxIndex;
        ButtonRight.Visible = !ButtonRight.Disabled;
        ButtonLeft.Disabled = _page == 0;
        ButtonLeft.Visible = !ButtonLeft.Disabled;
        
        int startIndex = _page * StickersOnOnePage * 2;

        // The child is removed before QueueFree so the child count drops at once and the loop
        // ends. QueueFree frees the node only at the end of the frame.
        while (LeftPageContainer.GetChildCount() > 0)
        {
            var child = LeftPageContainer.GetChild(0);
            LeftPageContainer.RemoveChild(child);
            child.QueueFree();
        }
        
        while (RightPageContainer.GetChildCount() > 0)
        {
            var child = RightPageContainer.GetChild(0);
            RightPageContainer.RemoveChild(child);
            child.QueueFree();
        }

        // Take with a Range that runs past the end returns only the entries that exist, so a short
        // last spread shows fewer containers instead of failing.
        foreach (var s in _allStickers.Take(new Range(startIndex, startIndex + StickersOnOnePage)))
        {
            var container = _stickerContainerScene.Instantiate<Collections_StickerContainer>();
            container.Visible = false;
            // The discovered state is looked up for this exact sticker and effect, so one effect
            // of a sticker can show as discovered while another does not.
            container.Initialize(s.Item1, s.Item2, GameDb.StickerRepository.IsDiscovered(s.Item1, s.Item2));
            container.HoverStart += OnHoverStart;
            container.HoverEnd += OnHoverEnd;
            LeftPageContainer.AddChild(container);

            container.Visible = true;
        }
            
        // The right page takes the next StickersOnOnePage entries after the left page's share of
        // the spread.
        foreach (var s in _allStickers.Take(new Range(startIndex + StickersOnOnePage, startIndex + StickersOnOnePage * 2)))
        {
            var container = _stickerContainerScene.Instantiate<Collections_StickerContainer>();
            container.Initialize(s.Item1, s.Item2, GameDb.StickerRepository.IsDiscovered(s.Item1, s.Item2));
            container.HoverStart += OnHoverStart;
            container.HoverEnd += OnHoverEnd;
            RightPageContainer.AddChild(container);
        }
    }

    public event Action EventCompleted;
    public void InitializeEvent(string poolId, string[] parameters)
    {
        
    }

    /// <summary>
    /// Replaces the shared list with every enabled sticker, ignoring VisibleInCollections and
    /// discovery order. Because the list is static, later openings re-sort this list. _page is
    /// kept, so the same spread is redrawn from the new list.
    /// </summary>
    public void ShowAll()
    {
        _allStickers = new List<(StringName, Sticker.Effect)>();
        var sortedVisible = GameDb.StickerRepository.GetAllEnabled();
        foreach (var data in sortedVisible)
        {
            _allStickers.Add((data.StickerId, Sticker.Effect.None));
            _allStickers.Add((data.StickerId, Sticker.Effect.Holographic));
            _allStickers.Add((data.StickerId, Sticker.Effect.Gold));
        }
        
        var index = _page * StickersOnOnePage * 2;
        ButtonRight.Disabled = index + StickersOnOnePage * 2 >= MaxIndex;
        ButtonRight.Visible = !ButtonRight.Disabled;
        ButtonLeft.Disabled = _page == 0;
        ButtonLeft.Visible = !ButtonLeft.Disabled;
        
        int startIndex = _page * StickersOnOnePage * 2;

        while (LeftPageContainer.GetChildCount() > 0)
        {
            var child = LeftPageContainer.GetChild(0);
            LeftPageContainer.RemoveChild(child);
            child.QueueFree();
        }
        
        while (RightPageContainer.GetChildCount() > 0)
        {
            var child = RightPageContainer.GetChild(0);
            RightPageContainer.RemoveChild(child);
            child.QueueFree();
        }

        foreach (var s in _allStickers.Take(new Range(startIndex, startIndex + StickersOnOnePage)))
        {
            var container = _stickerContainerScene.Instantiate<Collections_StickerContainer>();
            container.Visible = false;
            // Passing true draws every entry as discovered, whatever the repository records.
            container.Initialize(s.Item1, s.Item2, true);
            container.HoverStart += OnHoverStart;
            container.HoverEnd += OnHoverEnd;
            LeftPageContainer.AddChild(container);

            container.Visible = true;
        }
            
        foreach (var s in _allStickers.Take(new Range(startIndex + StickersOnOnePage, startIndex + StickersOnOnePage * 2)))
        {
            var container = _stickerContainerScene.Instantiate<Collections_StickerContainer>();
            container.Initialize(s.Item1, s.Item2, true);
            container.HoverStart += OnHoverStart;
            container.HoverEnd += OnHoverEnd;
            RightPageContainer.AddChild(container);
        }

        // Empties the preview, since the sticker it showed may no longer be on the page.
        ClearCard();
    }
}
