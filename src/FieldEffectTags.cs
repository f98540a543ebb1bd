/// <summary>
/// Shared string names used as field effect tags.
/// </summary>
public static class FieldEffectTags
{
	public static string FavBar = "FavBar";
	public static string Counter = "Counter";
}
