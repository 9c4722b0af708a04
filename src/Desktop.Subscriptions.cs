/*
 * Opens the onboarding or checkout flow through desktop endpoints. OpenCheckout sends plan and
 * priceType as enum names, quantity as its decimal string and code unchanged, all as parameters of
 * one POST.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static partial class Desktop
    {
        public static Task OpenOnboarding()
        {
            return REQ.New("desktop", "open-onboarding").PostAsync();
        }

        public static Task OpenCheckout(PlanType plan, PriceType priceType,
            int quantity, string code)
        {
            return REQ.New("desktop", "open-checkout")
                .WithParameter("plan", plan.ToString())
                .WithParameter("priceType", priceType.ToString())
                .WithParameter("code", code)
                .WithParameter("quantity", quantity.ToString())
                .PostAsync();
        }
    }
}
