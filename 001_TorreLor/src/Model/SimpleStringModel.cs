/*
 * Wraps a single string in an object under the Data property.
 */
namespace TorreLor.Model
{
    public class SimpleStringModel {
        public string Data { get; set; }
    }
}
