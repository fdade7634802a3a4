using colga;

static unsafe partial class Module1
{
    // Colour reduction: the 2^24-entry table of three floats that gi reads, the colour groups
    // (48-byte colorgroup records), the merge distance, and the group counts left and wanted.
    internal static float* wxyz_work;

    internal static colorgroup* es;

    internal static float dx;

    internal static int eg;

    internal static int dt;

    // AVI window: the open file, its video stream, the frame decoder, the header of the current
    // frame, the current frame number, the frame count and the play mode bits.
    internal static IAVIFile* ck;

    internal static IAVIStream* ca;

    internal static IGetFrame* cf;

    internal static tagBITMAPINFOHEADER* ce;

    internal static int cn;

    internal static int bx;

    internal static int cd;

    internal static void conv_wxyz_init()
    {
    }

    internal static void gm(image_info ii, colorgroup* groups, int idx1, int idx2)
    {
    }
}
