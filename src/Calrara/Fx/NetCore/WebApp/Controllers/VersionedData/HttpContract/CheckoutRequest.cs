using Calrara.Fx.Models.VersionedData;

namespace Calrara.Fx.NetCore.WebApp.Controllers.VersionedData.HttpContract
{
    /// <summary>
    /// Body of the checkout request.
    /// </summary>
    public class CheckoutRequest
    {
        public IVersionedDataIdentifier DataIdentifier { get; set; }
        public bool TakeOver { get; set; }
    }
}
