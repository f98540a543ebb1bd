/*
 * Declares two enumerations: the kinds of field effect, and the selectable difficulty levels.
 */
using Godot;
public enum FieldEffectType
{
    Stegosaurus,
    Cat,
    Snake,
    Bug,
    Fish,
    Coin
}
public enum DifficultyLevel
{
    Relaxed,
    Normal, 
    Hard
}
