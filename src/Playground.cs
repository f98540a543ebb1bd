/*
 * Offers two reward choices, motivation or fav, each tied to a toy that animates while the pointer
 * hovers over it. InitializeEvent must run first: it reads both quantities from parameters and
 * connects the option signals. A left click on either option runs the overlay's reward coroutine,
 * and EventCompleted is raised when that coroutine resumes after the overlay sequence.
 */
using Godot;
using System;
using System.Collections;
using Godot.Collections;
using Array = System.Array;

public partial class Playground : Control, IEvent, IView
{
    [Export] public AnimationPlayer Toy1AnimationPlayer;
    [Export] public AnimationPlayer Toy2AnimationPlayer;
    [Export] public Control OptionGainMotivation;
    [Export] public Control OptionGainFav;
    [Export] public Label Fav;
    [Export] public Label Motivation;
    [Export] public Panel_Overlay RewardOverlay;

    [Export] public Texture2D MotivationTexture;
    [Export] public Texture2D FavTexture;
    
    public event Action EventCompleted;

    public void InitializeEvent(string poolId, string[] parameters)
    {
        RewardOverlay.Visible = false;
        
        // parameters[0] is the motivation amount and parameters[1] the fav amount; int.Parse
        // throws on text that is not a whole number.
        _motivationQuantity = int.Parse(parameters[0]);
        _favQuantity = int.Parse(parameters[1]); // Just assume it is not null for now.
        
        Motivation.Text = $"Gain {_motivationQuantity} motivation";
        Fav.Text = $"Gain {_favQuantity} fav";
        
        // Each option sends its GUI input to its own click handler and its hover enter and exit to
        // its own toy player.
        OptionGainMotivation.Connect(Control.SignalName.GuiInput, new Callable(this, MethodName.OnMotivationInput));
        OptionGainMotivation.Connect(Control.SignalName.MouseEntered, new Callable(this, MethodName.OnMouseEnteredMotivation));
        OptionGainMotivation.Connect(Control.SignalName.MouseExited, new Callable(this, MethodName.OnMouseExitedMotivation));
        
        OptionGainFav.Connect(Control.SignalName.GuiInput, new Callable(this, MethodName.OnFavInput));
        OptionGainFav.Connect(Control.SignalName.MouseEntered, new Callable(this, MethodName.OnMouseEnteredFav));
        OptionGainFav.Connect(Control.SignalName.MouseExited, new Callable(this, MethodName.OnMouseExitedFav));
    }


    void OnMouseEnteredMotivation() => StartHover(Toy1AnimationPlayer);
    void OnMouseExitedMotivation() => EndHover(Toy1AnimationPlayer);
    void OnMouseEnteredFav() => StartHover(Toy2AnimationPlayer);
    void OnMouseExitedFav() => EndHover(Toy2AnimationPlayer);

    public void StartHover(AnimationPlayer player)
    {
        // Toy1 plays Toy_Hover_Animation and any other player plays Toy_Hover_Start_Animation;
        // either is followed by the queued idle loop.
        player.Play($"Toy_Hover{(player == Toy1AnimationPlayer ? string.Empty : "_Start")}_Animation");
        player.Queue("Toy_Hover_Idle_Animation");
    }

    public void EndHover(AnimationPlayer player)
    {
        // Playing RESET replaces the running hover animation.
        player.Play("RESET");
    }

    private int _motivationQuantity;
    private int _favQuantity;

    public void OnMotivationInput(InputEvent @event)
    {
        // Clicks are not handled while running inside the editor.
        if (Engine.IsEditorHint())
            return;

        if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
        {
            GD.Print("Selected motivation");
            // Motivation is capped at 3: with 2 stored and a quantity of 2, the result is Min(3,
            // 4) = 3.
            RunInfo.Motivation = Mathf.Min(3, RunInfo.Motivation + _motivationQuantity);
            CoroutineRunner.Run(ShowReward(MotivationTexture, "MOTIVATION"));
        }
    }

    public void OnFavInput(InputEvent @event)
    {
        if (Engine.IsEditorHint())
            return;

        if (@event is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
        {
            GD.Print("Selected FAV");
            CoroutineRunner.Run(ShowReward(FavTexture, "FAV"));
        }
    }

    /// <summary>
    /// The overlay coroutine is yielded first, so EventCompleted is raised only once
    /// CoroutineRunner resumes this coroutine after the overlay sequence.
    /// </summary>
    public IEnumerator ShowReward(Texture2D texture2D, string text)
    {
        yield return RewardOverlay.ShowReward(texture2D, text);
        EventCompleted?.Invoke();
    }

}
