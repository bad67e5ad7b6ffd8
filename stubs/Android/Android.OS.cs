// Stand-in for Android: Android.OS.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Android.OS
{
    /// <summary>Extras and saved state: a dictionary of values by key.</summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public void PutBoolean(string key, bool value)
        {
            _values[key] = value;
        }

        public int GetInt(string key, int defaultValue)
        {
            return _values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public bool GetBoolean(string key)
        {
            return GetBoolean(key, false);
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            return _values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;
        }

        public string GetString(string key)
        {
            return _values.TryGetValue(key, out var value) ? value as string : null;
        }
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public enum BuildVersionCodes
    {
        Q = 29
    }

    public static class Build
    {
        public static string Model { get; set; } = "Pixel";
        public static string Manufacturer { get; set; } = "Google";
        /// <summary>arm64-v8a on a 64-bit phone (a host setting), none on a 32-bit one.</summary>
        public static IList<string> Supported64BitAbis => Android.App.Host.Settings.Is64Bit ? new List<string> { "arm64-v8a" } : new List<string>();

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;
            public static string Release { get; set; } = "10";
        }
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime()
        {
            return Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;
        }
    }

    /// <summary>The UI thread's queue (the host's).</summary>
    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Queues work on the UI thread.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            Android.App.Host.Post(action);
            return true;
        }

    }

    public static class Process
    {
        public static int MyPid()
        {
            return Environment.ProcessId;
        }

        public static void KillProcess(int pid)
        {
            System.Diagnostics.Process.GetProcessById(pid).Kill();
        }
    }
}
