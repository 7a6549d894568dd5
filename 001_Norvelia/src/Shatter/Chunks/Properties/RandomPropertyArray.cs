/*
 * A property whose payload is just the payload of a PropertyArray of children, with no tag or id
 * of that inner array, and from which callers draw one child at random.
 */
namespace Shatter.Chunks.Properties
{
    /// <summary>
    /// Children stored like a PropertyArray's, of which only one, picked at random, applies.
    /// </summary>
    public class RandomPropertyArray : Property
    {
        PropertyArray Children = new PropertyArray();

        public override byte type { get { return (byte)Type.Random; } }

        public Property GetRandom()
        {
            // Unity's int Range leaves out its max, so three children give index 0, 1 or 2; an
            // empty list gives null instead of throwing.
            return Children.Length == 0 ? null : Children[UnityEngine.Random.Range(0, Children.Length)];
        }

        internal override int GetFileSize()
        {
            return Children.GetFileSize();
        }

        internal override void OnSerialize(byte[] stream, ref int index)
        {
            Children.OnSerialize(stream, ref index);
        }

        internal override void OnDeserialize(byte[] stream, ref int index)
        {
            Children.OnDeserialize(stream, ref index);
        }
    }
}
