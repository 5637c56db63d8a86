/*
 * Holds one key and value pair of strings, set through public fields or the two-argument
 * constructor.
 */
namespace CalraVia.Foundation
{
    public class DataAssignment
    {
        public string Key;
        public string Value;

        public DataAssignment()
        {

        }

        public DataAssignment(string Key, string Value)
        {
            this.Key = Key;
            this.Value = Value;
        }

    }
}
