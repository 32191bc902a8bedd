/*
 * Packs values into an in-memory byte stream for network messages and unpacks them again. Reads
 * must follow the same order and types as the writes, because the bytes carry no type markers.
 * Byte arrays get a one-byte length prefix. Ints and floats take four bytes, bools one, Vector3
 * twelve and Quaternion sixteen, all in BitConverter's machine byte order. One instance shares a
 * single position for reading and writing.
 */
using System.IO;
using System;
using UnityEngine;

namespace Lanrolin.Network
{
    public class NetworkStream
    {
        MemoryStream _internalStream;

        public NetworkStream()
        {
            _internalStream = new MemoryStream();
        }

        /// <summary>
        /// Exposes the buffer from offset to its end; for example, a 20-byte buffer with offset 4
        /// gives 16 readable bytes.
        /// </summary>
        public NetworkStream(byte[] buffer, int offset)
        {
            _internalStream = new MemoryStream(buffer, offset, buffer.Length - offset);
        }

        public byte[] ReceiveNext()
        {
            // The length prefix is a single byte, so 0 to 255 payload bytes follow it.
            byte length = (byte)_internalStream.ReadByte();
            byte[] buffer = new byte[length];
            _internalStream.Read(buffer, 0, length);
            return buffer;
        }

        public int ReceiveNextInt()
        {
            byte[] buffer = new byte[4];
            _internalStream.Read(buffer, 0, 4);
            return BitConverter.ToInt32(buffer, 0);
        }

        public float ReceiveNextFloat()
        {
            byte[] buffer = new byte[4];
            _internalStream.Read(buffer, 0, 4);
            return BitConverter.ToSingle(buffer, 0);
        }

        public bool ReceiveNextBool()
        {
            byte[] buffer = new byte[1];
            _internalStream.Read(buffer, 0, 1);
            return BitConverter.ToBoolean(buffer, 0);
        }

        public void SendNext(byte[] v)
        {
            // This is the counterpart of ReceiveNext: one length byte, then the raw bytes.
            _internalStream.WriteByte((byte)v.Length);
            _internalStream.Write(v, 0, v.Length);
        }

        public void SendNextInt(int v)
        {
            _internalStream.Write(BitConverter.GetBytes(v), 0, 4);
        }

        public void SendNextBool(bool v)
        {
            _internalStream.Write(BitConverter.GetBytes(v), 0, 1);
        }

        public void SendNextFloat(float v)
        {
            _internalStream.Write(BitConverter.GetBytes(v), 0, 4);
        }

        public byte[] ToArray()
        {
            // Returns the stream's entire contents, whatever the current position.
            return _internalStream.ToArray();
        }

        public void Dispose()
        {
            _internalStream.Dispose();
        }

        public void SendNext(Vector3 position)
        {
            // The x, y, z order matches ReceiveNextVector3's reads at offsets 0, 4 and 8.
            _internalStream.Write(BitConverter.GetBytes(position.x), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(position.y), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(position.z), 0, 4);
        }

        public void SendNext(Quaternion rotation)
        {
            // The x, y, z, w order matches ReceiveNextQuaternion's offsets 0, 4, 8 and 12 and the
            // Quaternion constructor's argument order.
            _internalStream.Write(BitConverter.GetBytes(rotation.x), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(rotation.y), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(rotation.z), 0, 4);
            _internalStream.Write(BitConverter.GetBytes(rotation.w), 0, 4);
        }

        public Vector3 ReceiveNextVector3()
        {
            byte[] buffer = new byte[12];
            _internalStream.Read(buffer, 0, 12);
            return new Vector3(BitConverter.ToSingle(buffer, 0), BitConverter.ToSingle(buffer, 4), BitConverter.ToSingle(buffer, 8));
        }

        public Quaternion ReceiveNextQuaternion()
        {
            byte[] buffer = new byte[16];
            _internalStream.Read(buffer, 0, 16);
            return new Quaternion(BitConverter.ToSingle(buffer, 0), BitConverter.ToSingle(buffer, 4), BitConverter.ToSingle(buffer, 8), BitConverter.ToSingle(buffer, 12));
        }


    }
}
