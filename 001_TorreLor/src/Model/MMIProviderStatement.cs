/*
 * Provider statement: a numeric ID paired with its text value.
 */
namespace TorreLor.Model
{
    public class MMIProviderStatement
    {
        public int ID { get; set; }
        public string Value { get; set; }
    }
}
