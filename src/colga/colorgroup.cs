using System.Runtime.InteropServices;

namespace colga
{
    /// <summary>
    /// One colour group of the reduction, 48 bytes as Module1.color_groups is indexed.
    /// Module1.compare_colorgroup sorts the records: an empty group (cnt 0) goes last, the others
    /// by max_g, max_r, max_b, max_a. max_g is the luma, max_r and max_b the red and blue
    /// differences, max_a the alpha (as argb_to_wxyz gives them); ave_r..ave_a are the group's mean
    /// ARGB channels, cnt its pixel count.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 48)]
    public struct colorgroup
    {
        [FieldOffset(0)]
        public int locked;
        [FieldOffset(4)]
        public float max_g;
        [FieldOffset(8)]
        public float max_r;
        [FieldOffset(12)]
        public float max_b;
        [FieldOffset(16)]
        public float max_a;
        [FieldOffset(20)]
        public float ave_r;
        [FieldOffset(24)]
        public float ave_g;
        [FieldOffset(28)]
        public float ave_b;
        [FieldOffset(32)]
        public float ave_a;
        [FieldOffset(36)]
        public int cnt;
    }
}
