/*
 * JSON body of the validate-parking call; ApiService reads only StatusCode and compares it with
 * 200 to decide whether a plate is valid.
 */
namespace Lantedor.Plugins.Pbp.NorreLin.Entities
{
    public sealed class LastChanceLookupResponse
    {
        public string GeneratedIn { get; set; }
        public string Message { get; set; }
        public string ScreenMessage { get; set; }
        public int ServiceCode { get; set; }
        public object ServiceResponseAction { get; set; }
        public int StatusCode { get; set; }
    }
}
