/*
 * Shows the control only while the current run's difficulty equals the exported level.
 */
using Godot;

public partial class VisibilitySwitch_Difficulty : VisibilitySwitch
{
    [Export] public DifficultyLevel Difficulty;

    protected override bool Condition() => RunInfo.DifficultyLevel == Difficulty;
}
