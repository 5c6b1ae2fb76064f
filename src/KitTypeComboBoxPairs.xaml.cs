/*
 * Pairs an integer key with a display string; the parameterless constructor allows building it by
 * setting properties.
 */
namespace Kit_Studio_2018
{
    public class KitTypeComboBoxPairs
    { 
        public int    _Key   { get; set; }
        public string _Value { get; set; }

        public KitTypeComboBoxPairs() { }

        public KitTypeComboBoxPairs(int _key, string _value)
        {
            _Key = _key;
            _Value = _value;
        }
    }
}
