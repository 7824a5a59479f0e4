// Stands in for the host platform's pay-by-plate API: only the members the NorreLin plug-in uses.
namespace Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data
{
    public class PayServiceZone
    {
        public PayServiceZone(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }
    }
}
