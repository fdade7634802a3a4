using colga;

static unsafe partial class Module1
{
    // Colour reduction: the 2^24-entry table of three floats that argb_to_wxyz_work reads, the
    // colour groups (48-byte colorgroup records), the merge distance, and the group counts left and
    // wanted.
    internal static float* wxyz_work;

    internal static colorgroup* color_groups;

    internal static float merge_distance;

    internal static int color_groups_left;

    internal static int color_groups_target;

    // Records in color_groups; after each sort the live groups (cnt not 0) come first.
    internal static int color_groups_cnt;

    // AVI window: the open file, its video stream, the frame decoder, the header of the current
    // frame, the current frame number, the frame count and the play mode bits.
    internal static IAVIFile* avi_file;

    internal static IAVIStream* avi_stream;

    internal static IGetFrame* avi_getframe;

    internal static tagBITMAPINFOHEADER* avi_frame_header;

    internal static int avi_frame_pos;

    internal static int avi_frame_count;

    internal static int avi_play_mode;

    /// <summary>
    /// Fills wxyz_work (allocated here, freed by conv_wxyz_final): for every 24-bit colour,
    /// the luma, Cb and Cr that argb_to_wxyz gives. A second call keeps the table it already has.
    /// </summary>
    internal static void conv_wxyz_init()
    {
        if (wxyz_work != null)
        {
            return;
        }
        wxyz_work = (float*) malloc(0x1000000 * 12);
        float* wxyz = stackalloc float[4];
        float* entry = wxyz_work;
        for (uint i = 0; i < 0x1000000; i++)
        {
            argb_to_wxyz(i, wxyz);
            entry[0] = wxyz[1];
            entry[1] = wxyz[2];
            entry[2] = wxyz[3];
            entry += 3;
        }
    }

    /// <summary>
    /// Merges group idx2 into idx1: the eight floats from max_g to ave_a become the means weighted
    /// by pixel count, the counts add up, idx2 is left empty (cnt 0) and color_groups_left drops by
    /// one.
    /// </summary>
    internal static void merge_colorgroup(image_info ii, colorgroup* groups, int idx1, int idx2)
    {
        colorgroup* g1 = groups + idx1;
        colorgroup* g2 = groups + idx2;
        float t = (float) g2->cnt / (float) (g1->cnt + g2->cnt);
        float* f1 = &g1->max_g;
        float* f2 = &g2->max_g;
        for (int i = 0; i < 8; i++)
        {
            f1[i] += (f2[i] - f1[i]) * t;
        }
        g1->cnt += g2->cnt;
        g2->cnt = 0;
        color_groups_left--;
    }
}
