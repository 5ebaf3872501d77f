// Stand-in for Unity's old networking layer: this is always the host, and states serialize through a
// byte buffer. No network.
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Writes floats, ints and Vector3s into a byte buffer read back in order; NetworkServer.active
    /// is always true here.
    /// </summary>
    public static class NetworkServer
    {
        public static bool active => true;
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public NetworkWriter() { writer = new BinaryWriter(stream); }

        public void Write(float value) => writer.Write(value);
        public void Write(int value) => writer.Write(value);
        public void Write(Vector3 value) { writer.Write(value.x); writer.Write(value.y); writer.Write(value.z); }
        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }

        public float ReadSingle() => reader.ReadSingle();
        public int ReadInt32() => reader.ReadInt32();
        public Vector3 ReadVector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }
}
