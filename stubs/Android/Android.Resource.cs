// Stand-in for Android: the framework's resource ids (Android.Resource), with Android's values.
namespace Android
{
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateActivated = 16843518;
            public const int StateFocused = 16842908;
            public const int StatePressed = 16842919;
        }

        public static class Id
        {
            public const int Home = 16908332;
            public const int Text1 = 16908308;
            public const int Text2 = 16908309;
            public const int Title = 16908310;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleListItem2 = 17367044;
        }
    }
}
