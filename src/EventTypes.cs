/*
 * Fixed StringName values for five event type ids, created once and shared through static readonly
 * fields.
 */
using Godot;

public class EventTypes
{
    public static readonly StringName Combat = "Combat";
    public static readonly StringName ScheduleSelection = "ScheduleSelection";
    public static readonly StringName ChooseStarterPack = "ChooseStarterPack";
    public static readonly StringName Craft = "Craft";
    public static readonly StringName Story = "Story";
}
