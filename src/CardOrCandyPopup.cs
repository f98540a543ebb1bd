/*
 * Shows two choice buttons, card and candy, each with its own animation and VFX players. On ready
 * it plays both appear animations, wires hover, exit and press handlers, and pushes the buttons
 * apart if their labels crowd. Pressing one button plays its press animation and the other's
 * disappear animation, and IsPlayingAnimation stays true until _Process has counted down the
 * longer of the two.
 */
using Godot;

public partial class CardOrCandyPopup : Control
{
    public bool Selected;
    public Button CardButton;
    public Button CandyButton;
    Control Card;
    Control Candy;
    AnimationPlayer _cardAnimationPlayer;
    AnimationPlayer _cardVFXAnimationPlayer;
    AnimationPlayer _candyAnimationPlayer;
    AnimationPlayer _candyVFXAnimationPlayer;
    /// <summary>
    /// Seconds left before both press-related animations finish; counted down each frame and may
    /// end slightly below zero.
    /// </summary>
    double _busy;

    public override void _Ready()
    {
        Card = GetNode<Control>("CardButton");
        Candy = GetNode<Control>("CandyButton");
        CardButton = GetNode<Button>("CardButton/Button");
        _cardAnimationPlayer = GetNode<AnimationPlayer>("CardButton/AnimationPlayer");
        _cardVFXAnimationPlayer = GetNode<AnimationPlayer>("CardButton/VFX/AnimationPlayer");
        CandyButton = GetNode<Button>("CandyButton/Button");
        _candyAnimationPlayer = GetNode<AnimationPlayer>("CandyButton/AnimationPlayer");
        _candyVFXAnimationPlayer = GetNode<AnimationPlayer>("CandyButton/VFX/AnimationPlayer");
        InitAnimations();
        AdjustButtonPositionsBasedOnTextLength();
    }

    public void AdjustButtonPositionsBasedOnTextLength()
    {
        Label cardLabel = Candy.GetNode("%Label") as Label;
        Label candyLabel = Card.GetNode("%Label") as Label;

        // Right edge of the label under Card minus left edge of the label under Candy, e.g. 100 +
        // 200 − 280 = 20.
        float labelsDistance = (candyLabel.GlobalPosition.X + candyLabel.Size.X) - cardLabel.GlobalPosition.X;
        // A 30-pixel margin is added, so with 20 each button moves 50 pixels outward.
        if (labelsDistance + 30 > 0)
        {
            Card.GlobalPosition = Card.GlobalPosition - (new Vector2(labelsDistance + 30, 0));
            Candy.GlobalPosition = Candy.GlobalPosition + (new Vector2(labelsDistance + 30, 0));
            GD.Print("Adjusted card or candy button positions");
        }
    }

    public void InitAnimations()
    {
        InitAndBindButtonAnimations(CardButton, _cardAnimationPlayer, _candyAnimationPlayer, "CardButton", "CandyButton", _cardVFXAnimationPlayer);
        InitAndBindButtonAnimations(CandyButton, _candyAnimationPlayer, _cardAnimationPlayer, "CandyButton", "CardButton", _candyVFXAnimationPlayer);
    }

    void InitAndBindButtonAnimations(Button button, AnimationPlayer anim, AnimationPlayer otherAnim, string prefix, string otherPrefix, AnimationPlayer vfxAnimPlayer)
    {
        anim.Play($"{prefix}_Appear_Animation");

        button.MouseEntered += () =>
        {
            vfxAnimPlayer.Stop();
            // Clearing the queue keeps an idle animation queued by an earlier hover from starting
            // after the new animation.
            anim.ClearQueue();
            anim.Play($"{prefix}_Hover_Start_Animation");
            anim.Queue($"{prefix}_Hover_Idle_Animation");
        };

        button.MouseExited += () =>
        {
            vfxAnimPlayer.Stop();
            anim.ClearQueue();
            anim.Play($"{prefix}_Default_Animation");
        };

        button.Pressed += () =>
        {
            anim.Play($"{prefix}_Press_Animation");
            otherAnim.Play($"{otherPrefix}_Disappear_Animation");
            // E.g. a 0.4 s press and a 0.6 s disappear give 0.6 s busy.
            _busy = Mathf.Max(anim.CurrentAnimationLength, otherAnim.CurrentAnimationLength);
        };
    }


    public bool IsPlayingAnimation()
    {
        return _busy > 0;
    }

    public override void _Process(double delta)
    {
        if (_busy > 0)
        {
            _busy -= delta;
        }
    }
}
