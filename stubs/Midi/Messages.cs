// Stand-in for midi-dot-net (Message, ChannelMessage, NoteMessage, NoteOnMessage, NoteOffMessage,
// ControlChangeMessage): the messages an input device raises. Each carries the device it came from
// and a DateTime that the device sets when the message arrives and that the receiver may restamp.
using System;

namespace Midi
{
    public abstract class Message
    {
        protected Message(DeviceBase device)
        {
            Device = device;
            DateTime = DateTime.Now;
        }

        public DeviceBase Device { get; }

        public DateTime DateTime { get; set; }
    }

    public abstract class ChannelMessage : Message
    {
        protected ChannelMessage(DeviceBase device, Channel channel) : base(device)
        {
            Channel = channel;
        }

        public Channel Channel { get; }
    }

    public abstract class NoteMessage : ChannelMessage
    {
        protected NoteMessage(DeviceBase device, Channel channel, Pitch pitch, int velocity) : base(device, channel)
        {
            if (pitch < 0 || (int)pitch > 127)
                throw new ArgumentOutOfRangeException(nameof(pitch));
            if (velocity < 0 || velocity > 127)
                throw new ArgumentOutOfRangeException(nameof(velocity));
            Pitch = pitch;
            Velocity = velocity;
        }

        public Pitch Pitch { get; }

        public int Velocity { get; }
    }

    public class NoteOnMessage : NoteMessage
    {
        public NoteOnMessage(DeviceBase device, Channel channel, Pitch pitch, int velocity) : base(device, channel, pitch, velocity)
        {
        }
    }

    public class NoteOffMessage : NoteMessage
    {
        public NoteOffMessage(DeviceBase device, Channel channel, Pitch pitch, int velocity) : base(device, channel, pitch, velocity)
        {
        }
    }

    public class ControlChangeMessage : ChannelMessage
    {
        public ControlChangeMessage(DeviceBase device, Channel channel, int control, int value) : base(device, channel)
        {
            if (control < 0 || control > 127)
                throw new ArgumentOutOfRangeException(nameof(control));
            if (value < 0 || value > 127)
                throw new ArgumentOutOfRangeException(nameof(value));
            Control = control;
            Value = value;
        }

        public int Control { get; }

        public int Value { get; }
    }
}
