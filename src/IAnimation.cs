/// <summary>
/// Contract for objects that can play an appearance animation.
/// </summary>
public interface IAnimation
{
    void Play_Appear();
}
