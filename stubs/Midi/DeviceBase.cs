// Stand-in for midi-dot-net (DeviceBase): what input and output devices share, their name.
namespace Midi
{
    public abstract class DeviceBase
    {
        protected DeviceBase(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
