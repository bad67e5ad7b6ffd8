using System;

namespace Conductor.Util
{
    public static class ObjectExtensions
    {
        /// <summary>Runs the action on the object and returns the object, to set it up where it is assigned.</summary>
        public static T Apply<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }
    }
}
