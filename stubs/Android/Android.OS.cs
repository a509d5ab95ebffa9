// Stand-in for Android.OS, Android.Runtime, Android.Manifest and Java.Util (Mono.Android): only the members 003 calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutBoolean(string key, bool value) => values[key] = value;

        public void PutString(string key, string value) => values[key] = value;

        public override string ToString() => Format(values);

        internal static string Format(IDictionary<string, object> values)
            => "{" + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)) + "}";
    }

    public enum BuildVersionCodes
    {
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string Manufacturer => "QuabeVik";
        public static string Model => "Console Phone";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        // The app's resource ids are final constants here; there are no library resources to renumber.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}

namespace Java.Util
{
    // 003 imports this namespace without using a type of it.
    internal static class NamespaceMarker
    {
    }
}
