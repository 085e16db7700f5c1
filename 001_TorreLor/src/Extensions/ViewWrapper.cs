/*
 * Pairs a value with display text; ToString returns that text, so a list that shows items through
 * ToString shows the label.
 */
namespace TorreLor.Extensions
{
    public class ViewWrapper<T>
    {
        public T Obj { get; set; }
        public string Display { get; set; }

        public ViewWrapper(T obj, string display)
        {
            this.Obj = obj;
            this.Display = display;
        }

        public override string ToString()
        {
            return this.Display;
        }
    }
}
