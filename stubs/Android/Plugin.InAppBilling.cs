// Stand-in for Plugin.InAppBilling. The app names its namespace only (a using, and no member), so
// this one empty type keeps the namespace; there is nothing to buy through it.
namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
    }
}
