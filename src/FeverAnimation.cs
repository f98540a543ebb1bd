using Godot;

/// <summary>
/// The FEVER counter at the top of the text in combat
/// </summary>
public partial class FeverAnimation : TextAnimation
{
    /// <summary>
    /// The nodes to have their text replaced by the current fever level
    /// </summary>
    [Export]
    public Label[]? Labels;

    protected override string Appear => "FeverMultiplier_Appear_Animation";

    // Sets the number of all labels to the given number
    public void SetNumber(int number)
    {
        // Labels must be assigned; every label gets the same number, e.g. 3 becomes "3".
        foreach (var label in Labels!)
        {
            label.Text = $"{number}";
        }
    }
}
