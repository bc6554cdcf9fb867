/*
 * Lists four cached operation kinds, with default values 0 to 3 in declaration order.
 */
namespace Brarovo.Front.Api.BoiteNoire.LocalStorage
{
    public enum CachedOperationType
    {
        PosEvent,
        PosEventProForma,
        CashInOut,
        ClockOnOffEvent
    }
}
