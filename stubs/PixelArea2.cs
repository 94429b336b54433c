// Stand-in for the outside correction-protocol assembly that the library's using line names:
// MultiLayerAreaCoefFileHeader has a field of this type, and nothing reads its members, so it has
// none.
namespace Nova.LCT.CorrectionProtocol
{
    public struct PixelArea2
    {
    }
}
