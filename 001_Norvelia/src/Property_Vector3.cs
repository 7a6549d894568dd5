/*
 * A serializable property holding a Vector3 range and a tag for the transform part it applies to.
 * Next draws a random vector between Start and End, one axis at a time.
 */
using System;
using UnityEngine;
using Shatter;
using Shatter.Chunks.Properties;

public class Property_Vector3 : Property
{
    public enum Vector3Type
    {
        Position,
        Rotation,
        Scale,
    }

    public Vector3Type VecType;
    public Vector3 Start;
    public Vector3 End;


    public Vector3 Next()
    {
        return new Vector3(UnityEngine.Random.Range(Start.x, End.x),
                            UnityEngine.Random.Range(Start.y, End.y),
                                UnityEngine.Random.Range(Start.z, End.z));
    }

    public override byte type
    {
        get
        {
            return 4;
        }
    }

    internal override int GetFileSize()
    {
        // One byte for VecType plus two vectors of three 4-byte floats: 1 + 24 = 25 bytes.
        return 1 + 4 * 3 * 2;
    }

    internal override void OnSerialize(byte[] stream, ref int index)
    {
        Converter.Include(stream, (byte)VecType, ref index);
        Start.Serialize(stream, ref index);
        End.Serialize(stream, ref index);
    }

    internal override void OnDeserialize(byte[] stream, ref int index)
    {
        // Reads back in the order OnSerialize wrote: the type byte, then Start, then End.
        VecType = (Vector3Type)stream[index];
        index++;
        stream.Deserialize(ref Start, ref index);
        stream.Deserialize(ref End, ref index);
    }
}
