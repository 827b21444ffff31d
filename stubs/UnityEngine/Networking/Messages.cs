// Stand-in for UNET (Unity's networking): message base and the binary writer/reader of message payloads.
using System.IO;

namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private readonly BinaryWriter _writer;

        public NetworkWriter() => _writer = new BinaryWriter(_stream);

        public void Write(string value) => _writer.Write(value ?? string.Empty);
        public void Write(int value) => _writer.Write(value);
        public void Write(short value) => _writer.Write(value);
        public void Write(float value) => _writer.Write(value);
        public void Write(bool value) => _writer.Write(value);

        public void Write(Vector2 value)
        {
            _writer.Write(value.x);
            _writer.Write(value.y);
        }

        /// <summary>
        /// Internal here; UNET's NetworkWriter.ToArray is public.
        /// </summary>
        internal byte[] ToArray() => _stream.ToArray();
    }

    public class NetworkReader
    {
        private readonly BinaryReader _reader;

        /// <summary>
        /// Internal here, while UNET's NetworkReader has a public constructor that takes a byte
        /// array.
        /// </summary>
        internal NetworkReader(byte[] data) => _reader = new BinaryReader(new MemoryStream(data));

        public string ReadString() => _reader.ReadString();
        public int ReadInt32() => _reader.ReadInt32();
        public short ReadInt16() => _reader.ReadInt16();
        public float ReadSingle() => _reader.ReadSingle();
        public bool ReadBoolean() => _reader.ReadBoolean();
        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
    }
}
