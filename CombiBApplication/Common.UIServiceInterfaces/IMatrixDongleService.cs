/*
 * Tells whether the C30 bit and the C30 factory bit are set.
 */
namespace Common.UIServiceInterfaces
{
    public interface IMatrixDongleService
    {
        bool IsC30BitSet();

        bool IsC30FactoryBitSet();
    }
}
