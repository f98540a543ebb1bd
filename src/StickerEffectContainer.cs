/*
 * Stacks the non-effect children from the top, then lays out the StickerEffect children below them
 * in ascending Priority order and sets the minimum height to fit. Drag and stop-drag events
 * trigger a layout pass and then a deferred renumbering of priorities by vertical position. A
 * sound plays when that order changes. Initialize must run before Register, because Initialize
 * creates the list.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Godot;
using System.Text;

[Tool]
public partial class StickerEffectContainer : Control
{
    private StringName _costContainer = "CostContainer";
    [Export] public float MarginTop;
    [Export] public float MarginBottom;
    [Export] public float VSeparation;
    public bool LockPriority { get; set; }
    
    private List<StickerEffect> _stickerEffects;
    private bool _initialized;
    
    public void Initialize()
    {
        // The guard keeps repeated calls from subscribing to VisibilityChanged more than once.
        if (_initialized) return;
        _initialized = true;

        if (_stickerEffects == null)
            _stickerEffects = new List<StickerEffect>();

        var children = GetChildren();
        foreach (var c in children)
            if (c is StickerEffect effect)
                Register(effect);   

        Update();

        VisibilityChanged += OnVisibilityChanged;
    }

    private void OnVisibilityChanged()
    {
        DeferredUpdate();
    }

    public void Register(StickerEffect e)
    {
        // Skipping known effects prevents double subscription to their drag events.
        if (_stickerEffects.Contains(e)) return;
        _stickerEffects.Add(e);

        e.Drag += OnDrag;
        e.StopDrag += OnStopDrag;
    }

    public void Unregister(StickerEffect e)
    {
        if (!_stickerEffects.Remove(e)) return;

        e.Drag -= OnDrag;
        e.StopDrag -= OnStopDrag;
    }

    private void OnDrag(StickerEffect e)
    {
        Update();
        // This is deferred so priorities are read from the positions after this layout pass.
        CallDeferred(MethodName.UpdatePrioritiesWithSound);
    }

    private void OnStopDrag(StickerEffect e) => OnDrag(e);

    public void DeferredUpdate()
    {
        CallDeferred(MethodName.Update);
    }

    private bool _fix;
    public override void _Process(double delta)
    {
        if (Engine.IsEditorHint()) return;

        // Every Update sets _fix, so one extra layout pass runs on the next frame and then clears
        // it.
        if (!_fix) return;
        Update();
        _fix = false;
    }

    public void SetEffectPriority(StickerEffect e, int priority)
    {
        // For example, with effects at priorities 1 and 2, giving a new effect priority 1 moves
        // the old 2 to 3 first, then the old 1 to 2.
        if (TryGetEffectWithPriority(priority, out var other))
            PushPriority(other);
        e.Priority = priority;

        Update();
        CallDeferred(MethodName.UpdatePriorities);
    }

    private void PushPriority(StickerEffect e)
    {
        // Push the next one up.
        var newPriority = e.Priority + 1;
        // The recursion stops at the first priority no effect holds.
        if (TryGetEffectWithPriority(newPriority, out var other))
            PushPriority(other);
        
        e.Priority = newPriority;
    }

    private bool TryGetEffectWithPriority(int priority, out StickerEffect e)
    {
        foreach (var child in _stickerEffects)
        {
            if (child.Priority != priority) continue;

            e = child;
            return true;
        }

        e = null;
        return false;
    }

    public void Update()
    {
        _fix = true;

        var sizeY = 0.0f;

        for (var i = 0; i < GetChildCount(); i++)
        {
            var child = GetChild<Control>(i);
            if (child is StickerEffect) continue;

            if (child.Name == _costContainer)
            {
                // A CostContainer takes no space when none of its children are visible. The cast
                // assumes every child is a Control.
                if (!child.GetChildren().Any(c => ((Control)c).Visible)) continue;
            }

            child.Position = new Vector2(0, sizeY);
            
            sizeY += child.Size.Y;
        }

        // This is the header height. Effects are later clamped so they never sit above it.
        var targetSize = sizeY;

        sizeY += MarginTop;

        foreach (var e in _stickerEffects.OrderBy(e => e.Priority))
        {
            if (e is null or { Visible: false }) continue;

            var positionY = sizeY + VSeparation;

            // A dragged effect keeps its position under the pointer but still reserves its slot's
            // height.
            if (!e.IsBeingDragged)
            {
                // The anchors are zeroed so Position and Size apply directly, with the width
                // matching the container.
                e.SetAnchorsPreset(LayoutPreset.FullRect);
                e.AnchorLeft = 0;
                e.AnchorRight = 0;
                e.AnchorTop = 0;
                e.AnchorBottom = 0;
                e.Position = new Vector2(0, positionY);
                e.Size = new Vector2(Size.X, 0);
            }

            sizeY = positionY + e.Size.Y;
        }

        sizeY += MarginBottom;

        CustomMinimumSize = new Vector2(0, sizeY);

        foreach (var child in _stickerEffects)
        {
            // This keeps every effect, including a dragged one, inside the container horizontally
            // and below the header vertically.
            child.Position = new Vector2(
                Mathf.Clamp(child.Position.X, 0, Size.X),
                Mathf.Clamp(child.Position.Y, targetSize, Mathf.Max(targetSize, Size.Y))
            );
            // A dragged effect is drawn above its siblings.
            child.ZIndex = child.IsBeingDragged ? 100 : 0;
        }
    }

    private void Sort()
    {
        _stickerEffects.Sort((e1, e2) =>
        {
            var diffY = e1.Position.Y - e2.Position.Y;
            // Effects whose Y values are nearly equal compare as equal.
            if (Math.Abs(diffY) < float.Epsilon) return 0;
            return diffY > 0 ? 1 : -1;
        });
    }

    private void UpdatePriorities()
    {
        UpdatePriorities(out _);
    }

    private void UpdatePriorities(out bool priorityChanged)
    {
        Sort();

        priorityChanged = false;

        // Priorities are renumbered 0..n-1 in top-to-bottom order. For example, effects at Y 300
        // and 120 with priorities 0 and 1 become 1 and 0, and the change is reported.
        for (var i = 0; i < _stickerEffects.Count; i++)
        {
            var effect = _stickerEffects[i];
            if (i != effect.Priority)
                priorityChanged = true;

            effect.Priority = i;
            effect.UpdateDescription();
        }
    }

    private void UpdatePrioritiesWithSound()
    {
        UpdatePriorities(out var changed);
        if (changed)
            MusicManager.PlaySound("StickerEffect_Reorder");
    }

    public override string ToString()
    {
        if (_stickerEffects == null)
            _stickerEffects = new List<StickerEffect>();
        
        var sb = new StringBuilder();
        sb.AppendLine("EffectsContainer:");
        foreach (var e in _stickerEffects)
            sb.AppendLine($" - {e.StickerResourceType}: {e.Priority}");

        return sb.ToString();
    }
}
