/*
 * Material identifiers; ArtPalette.Pixel chooses the colour and pattern for each.
 */
namespace PowerElec.Art {
    internal enum Surface {
        Wood,
        Iron,
        Copper,
        Stone,
        Linen,
        Amber,
        Glow,
        BlueCore,
        BlueGlow,
        GreenCore,
        GreenGlow,
    }
}
