// Stand-in for Android: Android.Renderscripts. No RenderScript here: Create throws
// RSRuntimeException, as on a device without it, and the caller falls back to its own blur.
using Android.Content;
using Android.Graphics;

namespace Android.Renderscripts
{
    public class RSRuntimeException : Java.Lang.RuntimeException
    {
        public RSRuntimeException(string message) : base(message)
        {
        }
    }

    public class BaseObj : Java.Lang.Object
    {
        public void Destroy()
        {
        }
    }

    public class RenderScript : BaseObj
    {
        private RenderScript()
        {
        }

        public RSMessageHandler MessageHandler { get; set; }

        public static RenderScript Create(Context context)
        {
            throw new RSRuntimeException("RenderScript is not available");
        }

        public static void ReleaseAllContexts()
        {
        }

        public class RSMessageHandler : Java.Lang.Object
        {
        }
    }

    public enum AllocationUsage
    {
        Script = 1
    }

    public sealed class Type : BaseObj
    {
    }

    public sealed class Element : BaseObj
    {
        public static Element U8_4(RenderScript rs)
        {
            return new Element();
        }
    }

    public class Allocation : BaseObj
    {
        public Type Type { get; } = new Type();

        public static Allocation CreateFromBitmap(RenderScript rs, Bitmap b, MipmapControl mips, AllocationUsage usage)
        {
            return new Allocation();
        }

        public static Allocation CreateTyped(RenderScript rs, Type type)
        {
            return new Allocation();
        }

        public void CopyTo(Bitmap b)
        {
        }

        public enum MipmapControl
        {
            MipmapNone = 0
        }
    }

    public sealed class ScriptIntrinsicBlur : BaseObj
    {
        public static ScriptIntrinsicBlur Create(RenderScript rs, Element e)
        {
            return new ScriptIntrinsicBlur();
        }

        public void SetInput(Allocation ain)
        {
        }

        public void SetRadius(float radius)
        {
        }

        public void ForEach(Allocation aout)
        {
        }
    }
}
