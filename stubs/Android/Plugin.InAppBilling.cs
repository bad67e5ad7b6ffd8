// Stand-in for Plugin.InAppBilling. The app names the namespace only; the stand-in answers
// unpaid: no purchase is ever found, and a purchase request fails.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase = 0,
        Subscription = 1
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
    }

    public class InAppBillingPurchaseException : System.Exception
    {
        public InAppBillingPurchaseException(string message) : base(message)
        {
        }
    }

    public interface IInAppBilling
    {
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; set; } = new Unpaid();

        private sealed class Unpaid : IInAppBilling
        {
            public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            {
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(new InAppBillingPurchase[0]);
            }

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
            {
                throw new InAppBillingPurchaseException("Billing is unavailable");
            }
        }
    }
}
