/*
 * Five stateless architecture types. Each one overrides Bits with its word size (32 or 64) and
 * Name with a fixed display string, so any two instances of the same type behave the same.
 */
using System.Runtime.Versioning;

namespace Unity.IL2CPP.Common
{
    public class x86Architecture : Architecture
    {
        public override int Bits => 32;
        public override string Name => "x86";
    }

    public class x64Architecture : Architecture
    {
        public override int Bits => 64;
        public override string Name => "x64";
    }

    public class ARMv7Architecture : Architecture
    {
        public override int Bits => 32;
        public override string Name => "ARMv7";
    }

    public class ARM64Architecture : Architecture
    {
        public override int Bits => 64;
        public override string Name => "ARM64";
    }

    public class EmscriptenJavaScriptArchitecture : Architecture
    {
        public override int Bits => 32;
        public override string Name => "EmscriptenJavaScript";
    }
}
