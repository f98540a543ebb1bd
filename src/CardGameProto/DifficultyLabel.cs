/*
 * Sets the label's text once, on ready, from the run's difficulty level.
 */
using System;
using Godot;

namespace CardGameProto;

public partial class DifficultyLabel : Label
{
    public override void _Ready()
    {
        // A level named Hard, for example, yields the key DIFFICULTY_HARD.
        Text = Utu.Tr("DIFFICULTY_" + RunInfo.DifficultyLevel.ToString().ToUpper());
    }
}
