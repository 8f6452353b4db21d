/*
 * Carries one FlashNet message: source and destination distances, a direction, and content bytes,
 * all fixed at construction. MBL builds every packet with source 0 and direction Right.
 */
namespace FlashMe.Flash_programming
{
    public class Packet
    {
        public enum Directions { Left, Right, RightCAN }
        
        byte sourceDistance;
        public byte SourceDistance { get { return sourceDistance; } }
        
        byte destinationDistance;
        public byte DestinationDistance { get { return destinationDistance; } }

        Directions direction;
        public Directions Direction { get { return direction; } }
        
        byte[] content;
        public byte[] Content { get { return content; } }

        public Packet(byte sourceDistance, byte destinationDistance, Directions direction, byte[] content)
        {
            this.sourceDistance = sourceDistance;
            this.destinationDistance = destinationDistance;
            this.direction = direction;
            // The array reference is stored as given, so later changes to the caller's array show
            // through Content.
            this.content = content;
        }
    }
}
