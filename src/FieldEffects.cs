/// <summary>
/// Base data for a field effect, with subclasses adding a duration or an amount.
/// </summary>
public abstract class FieldEffect
{
    public PlayerFlags PlayerFlags;
    public FieldEffectType EffectType;
    public SpecialFieldEffectType AttachedSpecialFieldEffect;
    
    public string Description;
    
    public string[] Tags;
}

public class FieldEffectWithDuration : FieldEffect
{
    public int Duration;
}

public class FieldEffectWithAmount : FieldEffect
{
    public int Amount;
}
