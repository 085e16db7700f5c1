/*
 * Wraps a single Challenge string and has no other members or logic.
 */
namespace TorreLor.Model
{
    public class ChallengeModel
    {
        public string Challenge { get; set; }
    }
}
