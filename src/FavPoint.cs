/*
 * Shows one point marker whose shield image follows FavPointData.Shielded, which also sets its
 * battle health to 2 instead of 1. Callers start an appear, disappear or default animation and may
 * set AutoDestroy or AutoDisable; each frame, once the animation stops, the node either frees
 * itself or hides and stops processing until RefreshView makes it visible again.
 */
using System;
using Godot;
using Godot.Collections;
using Array = Godot.Collections.Array;

public class FavPointData
{
    public bool Shielded;

    public int BattleHealth
    {
        get
        {
            if (!Shielded)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }
    }

    public FavPointData()
    {
        Shielded = false;
    }
    public FavPointData(bool shielded)
    {
        Shielded = shielded;
    }
}

public partial class FavPoint : Control
{
    [Export]
    public AnimationPlayer AnimationPlayer;

    [Export]
    public TextureRect Shield;

    public bool AutoDestroy = false;
    public bool AutoDisable = false;

    public FavPointData FavPointData;

    /// <summary>
    /// FavPointData must be assigned before the node is ready, since its Shielded flag is read
    /// here.
    /// </summary>
    public override void _Ready()
    {
        Shield.Visible = FavPointData.Shielded;

        AnimationPlayer.SpeedScale = GameSettings.Instance.GameSpeed;
    }

    public override void _Process(double delta)
    {
        // Set these flags only after starting an animation; otherwise the next frame finds nothing
        // playing and acts at once.
        if (AutoDestroy)
        {
            if (!AnimationPlayer.IsPlaying())
            {
                this.QueueFree();
            }
        }

        if (AutoDisable)
        {
            if (!AnimationPlayer.IsPlaying())
            {
                this.Scale = Vector2.One;
                this.Visible = false;
                this.SetProcess(false);
                AutoDisable = false;
            }
        }
    }

    /// <summary>
    /// Undoes the hidden, non-processing state AutoDisable leaves and re-reads Shielded, so a
    /// reused point shows its current data.
    /// </summary>
    public void RefreshView()
    {
        this.Scale = Vector2.One;
        this.SetProcess(true);
        this.Visible = true;
        Shield.Visible = FavPointData.Shielded;
    }

    public void Play_Appear()
    {
        AnimationPlayer.Play("FavPoint_Appear_Animation");
    }
    public void Play_Disappear()
    {
        AnimationPlayer.Play("FavPoint_Disappear_Animation");
    }
    public void Play_Default()
    {
        AnimationPlayer.Play("FavPoint_Default_Animation");
    }

    public bool IsPlaying()
    {
        return AnimationPlayer.IsPlaying();
    }
}
