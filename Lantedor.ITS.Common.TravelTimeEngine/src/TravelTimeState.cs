/*
 * Delay levels returned by ITtEntityWithState, from UNKNOWN through TIER_2.
 */
namespace Lantedor.ITS.Common.TravelTimeEngine
{
  public enum TravelTimeState
  {
    UNKNOWN,
    NORMAL,
    TIER_0,
    TIER_1,
    TIER_2
  }
}
