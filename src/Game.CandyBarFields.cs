/*
 * Adds two public CandyBar fields to Game, one for the player and one for the NPC.
 */
using Godot;
using static Game;
using static StateMachine;

public partial class Game : Control, IEvent, IView
{

    #region Candy

    public CandyBar PlayerCandyBar;
    public CandyBar NpcCandyBar;

    #endregion

}
