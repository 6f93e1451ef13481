// Stand-in for Machina's game message header: the 32-byte header's fields, in their order.
namespace Machina.FFXIV
{
    public struct FFXIVMessageHeader
    {
        public uint MessageLength;
        public uint ActorID;
        public uint LoginUserID;
        public uint Unknown1;
        public ushort Unknown2;
        public ushort MessageType;
        public uint Unknown3;
        public uint Seconds;
        public uint Unknown4;
    }
}
