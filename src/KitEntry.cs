/*
 * Holds one kit's type, icon and two colors, and derives the type's display label, sort key and
 * icon resource path at construction.
 */
using System.Windows.Media;

namespace Kit_Studio_2018
{
    public class KitEntry
    {
        public byte    KitType        { get; set; }
        public string  KitTypeName    { get; set; }
        public string  KitTypeOrder   { get; set; }

        public byte    IconType       { get; set; }

        public Color   Color1         { get; set; }
        public Color   Color2         { get; set; }

        public string  KitIconFileName { get; set; }

        public KitEntry(byte kitType, byte iconType, Color color1, Color color2)
        {
            KitType = kitType;
            // The indexer throws when kitType is not a key of the table; element 0 is the label,
            // element 1 the order key.
            KitTypeName = StaticStructures.kitTypeNamePairs[kitType][0];
            KitTypeOrder = StaticStructures.kitTypeNamePairs[kitType][1];

            IconType = iconType;

            // Pack URI with encoded spaces, so iconType 3 gives .../resources/3.png.
            KitIconFileName = string.Format("/Kit%20Studio%202018;component/resources/{0}.png", iconType);
            Color1 = color1;
            Color2 = color2;
        }
    }
}
