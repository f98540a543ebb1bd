/*
 * Copies this label's text, and its size if MatchSize is set, onto every EffectLabels entry, on
 * each Text change and every editor frame.
 */
using Godot;

[Tool]
public partial class OutlineRichTextLabel : RichTextLabel
{
    [Export]
    public bool MatchSize = false;

    [Export]
    public RichTextLabel[] EffectLabels { get; set; }

    /// <summary>
    /// Hides rather than overrides the base property, so only assignments made through this type
    /// propagate.
    /// </summary>
    public new string Text
    {
        get { return base.Text; }
        set
        {
            if (base.Text == value) return;
            base.Text = value;

            UpdateDependencies();
        }
    }

    private void UpdateDependencies()
    {
        foreach (var outline in EffectLabels)
        {
            outline.Text = base.Text;
            if (MatchSize)
            {
                outline.Size = base.Size;
            }
        }
    }

    public override void _Process(double delta)
    {
        // just for editor time updates
        if (Engine.IsEditorHint())
        {
            UpdateDependencies();
        }
    }
}
