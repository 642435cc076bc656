/*
 * Cue-point edits in the song editor: what was done, and how many cue points the song now has.
 */
namespace IxleLia.Messages
{
    public class CuePointAddedMessage
    {
    }

    public class CuePointEditedMessage
    {
    }

    public class CuePointRemovedMessage
    {
    }

    public class CuePointAmountChangedMessage
    {
        public CuePointAmountChangedMessage(int amountOfCuePoints)
        {
            AmountOfCuePoints = amountOfCuePoints;
        }

        public int AmountOfCuePoints { get; }
    }
}
