/*
 * Packs Unity vectors, colours and transforms into byte arrays at a running index, reads them
 * back, and turns a MemoryStream into bytes for IDeserialize objects. Each Serialize advances
 * index by the bytes it writes. Its matching Deserialize must read the same fields in the same
 * order, so composite values such as the matrix chain Vector3 calls back to back.
 */
using System;
using UnityEngine;
using System.IO;

namespace Shatter
{
    public static class Extentions
    {
        #region Size of Variables
        public const int SizeOf_Vector3 = 12;
        public const int SizeOf_Vector2 = 8;
        public const int SizeOf_Color32 = 4;
        #endregion
        #region Serialize and Deserialize
        /// <summary>
        /// Shared 32 KiB buffer that every ToBytes call reuses. It only grows: a 40000-byte stream
        /// replaces it with a 40000-byte array, which later, smaller streams keep using.
        /// </summary>
        static byte[] b = new byte[1024 * (int)32];
        public static byte[] ToBytes(this MemoryStream ms)
        {

            if (b.Length < ms.Length)
            {
                b = new byte[(int)ms.Length];
            }
            // Reads from the stream's current position into the start of the shared buffer. The
            // returned array can be longer than the data, and the next call overwrites it, so
            // callers must finish with it first.
            ms.Read(b, 0, (int)ms.Length);
            return b;
        }
        public static void Deserialize(this IDeserialize item, MemoryStream ms)
        {
            // Deserialization always starts at offset 0 of that buffer.
            int index = 0;
            item.Deserialize(ms.ToBytes(), ref index);
        }

        /// <summary>
        /// All serialization and deserialization releys on this very simple static method
        /// </summary>
        public static void Serialize(this Vector3 item, byte[] stream, ref int index)
        {
            Converter.Include(stream, item.x, ref index);
            Converter.Include(stream, item.y, ref index);
            Converter.Include(stream, item.z, ref index);
        }
        public static void Deserialize(this byte[] stream, ref Vector3 item, ref int index)
        {
            item.x = Converter.ToSingle(stream, ref index);
            item.y = Converter.ToSingle(stream, ref index);
            item.z = Converter.ToSingle(stream, ref index);
        }
        public static void Serialize(this Vector2 item, byte[] stream, ref int index)
        {
            Converter.Include(stream, item.x, ref index);
            Converter.Include(stream, item.y, ref index);
        }
        public static void Deserialize(this byte[] stream, ref Vector2 item, ref int index)
        {
            item.x = Converter.ToSingle(stream, ref index);
            item.y = Converter.ToSingle(stream, ref index);
        }
        public static void Serialize(this Color32 item, byte[] stream, ref int index)
        {
            Converter.Include(stream, item.r, ref index);
            Converter.Include(stream, item.g, ref index);
            Converter.Include(stream, item.b, ref index);
            Converter.Include(stream, item.a, ref index);
        }
        public static void Deserialize(this byte[] stream, ref Color32 item, ref int index)
        {
            // Each channel is read back as one raw byte, which matches SizeOf_Color32 of 4.
            item.r = stream[index++];
            item.g = stream[index++];
            item.b = stream[index++];
            item.a = stream[index++];

        }
        #endregion
        #region Matrix4x4
        public static Vector3 GetPosition(this Matrix4x4 m)
        {
            // Column 3 holds the translation of an affine matrix.
            return m.GetColumn(3);
        }
        public static Quaternion GetRotation(this Matrix4x4 m)
        {
            return m.rotation;
        }
        public static Vector3 GetScale(this Matrix4x4 m)
        {
            return m.lossyScale;
        }
        /// <summary>
        /// 36 bytes: position, Euler rotation and scale, the way a placed config is written.
        /// </summary>
        public static void Serialize(this Matrix4x4 item, byte[] stream, ref int index)
        {
            // Writes three Vector3 values, 36 bytes in all, so index advances by 36 for any
            // matrix.
            item.GetPosition().Serialize(stream, ref index);
            item.rotation.eulerAngles.Serialize(stream, ref index);
            item.lossyScale.Serialize(stream, ref index);
        }
        public static void Deserialize(this byte[] stream, out Matrix4x4 item, ref int index)
        {
            Vector3 p = Vector3.zero, r = Vector3.zero, s = Vector3.zero;
            stream.Deserialize(ref p, ref index);
            stream.Deserialize(ref r, ref index);
            stream.Deserialize(ref s, ref index);
            // The matrix is rebuilt from position, Euler angles and scale, so any shear in the
            // written matrix is not restored.
            item = Matrix4x4.TRS(p, Quaternion.Euler(r), s);
        }
        #endregion
    }
}
