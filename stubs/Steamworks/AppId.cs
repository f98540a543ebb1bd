// Stand-in for the Steam client library: only the members the game calls.
namespace Steamworks
{
    public readonly struct AppId
    {
        public AppId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }

        public static explicit operator AppId(uint value) => new AppId(value);

        public override string ToString() => Value.ToString();
    }
}
