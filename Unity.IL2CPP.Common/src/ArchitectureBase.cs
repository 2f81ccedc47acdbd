namespace Unity.IL2CPP.Common
{
    /// <summary>
    /// A processor architecture the generated code targets. Platforms tell them apart by type.
    /// </summary>
    public abstract class Architecture
    {
        public abstract int Bits { get; }
        public abstract string Name { get; }

        // Error messages name the architecture by interpolating it.
        public override string ToString() => Name;
    }
}
