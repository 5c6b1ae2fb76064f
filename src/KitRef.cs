/*
 * Kit reference ID with a string sort key; the default "999" matches the Unused entry's third
 * column in StaticStructures.
 */
namespace Kit_Studio_2018
{
    public class KitRef
    {
        public uint   KitRefID      { get; set; }
        public string KitRefIDOrder { get; set; }

        public KitRef(uint kitRefId, string kitRefIdOrder = "999")
        {
            KitRefID = kitRefId;
            KitRefIDOrder = kitRefIdOrder;
        }
    }
}
