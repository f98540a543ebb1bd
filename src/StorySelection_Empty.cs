/*
 * A selection whose run finishes at once and changes nothing.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;

public partial class StorySelection_Empty : StorySelection
{
    public override IEnumerator Run()
    {
        yield break;
    }
}
