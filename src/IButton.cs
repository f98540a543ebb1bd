/*
 * Contract for button-like objects that raise a Pressed event with no arguments.
 */
using Godot;
using System;

public interface IButton
{
    event Action Pressed;
}
