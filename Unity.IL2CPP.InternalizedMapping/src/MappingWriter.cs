/*
 * Declares a public writer type that has no members or behaviour.
 */
namespace Unity.IL2CPP.InternalizedMapping;

public class MappingWriter
{
}
