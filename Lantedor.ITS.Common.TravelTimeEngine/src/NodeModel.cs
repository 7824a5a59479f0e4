/*
 * Enumerates the kinds of detection node model the engine distinguishes.
 */
namespace Lantedor.ITS.Common.TravelTimeEngine
{
  public enum NodeModel
  {
    bluetoad,
    blufax,
    lantedor_lpr,
    generic,
    passive
  }
}
