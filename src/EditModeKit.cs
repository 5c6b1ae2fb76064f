/*
 * Pairs a kit reference ID with the raw kit bytes it identifies, storing both as given.
 */
namespace Kit_Studio_2018
{
    public class EditModeKit
    {
        public uint   KitRefID  { get; set; }
        public byte[] KitData   { get; set; }

        public EditModeKit(uint kitRefId, byte[] kitData)
        {
            KitRefID = kitRefId;
            KitData  = kitData;
        }
    }
}
