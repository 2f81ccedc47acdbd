/*
 * Identifies a mapping by managed method text and assembly name, compared by value as a dictionary
 * key.
 */
namespace Unity.IL2CPP.InternalizedMapping;

public record struct MappingKey
{
    public required string Method;
    public required string AssemblyName;
}
