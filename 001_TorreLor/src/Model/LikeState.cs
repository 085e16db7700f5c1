/*
 * Neutral is zero, the default; Liked 1 and Disliked 2 follow.
 */
namespace TorreLor.Model
{
    public enum LikeState
    {
        Neutral = 0,
        Liked,
        Disliked
    }
}
