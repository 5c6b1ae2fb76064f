/*
 * Integer key and value pair; the parameterless constructor also lets it be built by setting
 * properties.
 */
namespace Kit_Studio_2018
{
    public class IconTypeComboBoxPairs
    { 
        public int _Key   { get; set; }
        public int _Value { get; set; }

        public IconTypeComboBoxPairs() { }

        public IconTypeComboBoxPairs(int _key, int _value)
        {
            _Key = _key;
            _Value = _value;
        }
    }
}
