/*
 * Video tour link kinds; Video is zero, and the rest follow implicitly as 1 to 4.
 */
namespace TorreLor
{
    public enum VideoTourLinkType
    {
        Video = 0,
        WebpageLink,
        YouTubeVideo,
        VimeoVideo,
        FacebookVideo
    }
}
