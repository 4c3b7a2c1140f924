/*
 * Reasons reported to a callback, numbered from zero in declaration order.
 */
namespace Talritix.Common.Basic;

public enum RhoCallbackReason : int
{
    IsSmallPrime,
    IsProbablePrime,
    SmallFound,
    RhoFound,
    Progress,
    FailureRestart
}
