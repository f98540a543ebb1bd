/*
 * Adds nothing to ItemResource, so derived items get only the base behavior.
 */
using Godot;

public abstract class ForEveryXFeverIncreasedItem : ItemResource
{

}
