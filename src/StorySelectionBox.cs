using Godot;

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Box with multiple selections.
/// </summary>
public partial class StorySelectionBox : Control
{
    /// <summary>
    /// Single selection scene.
    /// </summary>
    [Export] PackedScene SelectionScene { get; set; }
    /// <summary>
    /// Single selection text part.
    /// </summary>
    [Export] public RichTextLabel DescriptionText;
    /// <summary>
    /// Root for single selections.
    /// </summary>
    [Export] Control ButtonSelectionRoot { get; set; }
    /// <summary>
    /// Animator for the selection box.
    /// </summary>
    [Export] AnimationPlayer AnimationPlayer { get; set; }
    /// <summary>
    /// Spawned selections.
    /// </summary>
    public List<StorySelectionUI> Selections = new();
    /// <summary>
    /// Add single selection to the box.
    /// </summary>
    /// <param name="storySelection">Selection.</param>
    /// <param name="selected">Which action gets invoked when selected.</param>
    /// <returns>Instantiated selection.</returns>
    public StorySelectionUI AddSelection(StorySelection storySelection, System.Action selected)
    {
        var selectionEntry = storySelection.Entry;
        StorySelectionUI selection = SelectionScene.Instantiate() as StorySelectionUI;
        ButtonSelectionRoot.AddChild(selection);
        Selections.Add(selection);

        selection.Text.Text = Utu.Tr(selectionEntry.DescriptionLocalizationKey);
        selection.SubText.Text = Utu.Tr(selectionEntry.SubDescriptionLocalizationKey, storySelection.SubTextLocalizationParams);
        // The sub text row is shown only when a sub description key is set.
        selection.SubTextContainer.Visible = !string.IsNullOrEmpty(selectionEntry.SubDescriptionLocalizationKey);
        // Availability is checked again on click, since it can change after the box was built; a
        // blocked choice shows its message instead of running the action.
        selection.IsEnabled = storySelection.IsAvailable(out var message);
        selection.OnClick += () =>
        {
            if (!storySelection.IsAvailable(out var message))
            {
                selection.MessageCard.ShowMessage(message);
                return;
            }

            selected?.Invoke();
        };

        var imagePath = selectionEntry.ImagePath;
        // The picture, its caption and its load happen only when an image path is set; otherwise
        // the image area stays hidden.
        var hasImage = !string.IsNullOrEmpty(imagePath);
        selection.ImageContainer.Visible = hasImage;
        if (hasImage)
        {
            selection.ImageText.Text = Utu.Tr(selectionEntry.ImageLocalizationKey);
            selection.Image.Texture = GD.Load<Texture2D>(imagePath);
        }

        return selection;
    }

    /// <summary>
    /// Show selections.
    /// </summary>
    public IEnumerator Appear()
    {
        Visible = true;
        MusicManager.PlaySound("TextBox_Appear");
        yield break;
    }

    /// <summary>
    /// Hide selections.
    /// </summary>
    public IEnumerator Disappear()
    {
        // Hiding frees the whole box, so it cannot be shown again afterwards.
        QueueFree();
        yield break;
    }
    /// <summary>
    /// Clear current selections.
    /// </summary>
    public void ClearSelections()
    {
        foreach (var selection in Selections)
        {
            // Entries may already be freed elsewhere, hence the null check before freeing.
            selection?.QueueFree();
        }
        Selections.Clear();
    }
}
