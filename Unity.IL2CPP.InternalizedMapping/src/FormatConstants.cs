/*
 * Literal tokens the header reader matches to find and split mapping comments.
 */
namespace Unity.IL2CPP.InternalizedMapping;

public static class FormatConstants
{
    public const string BeginHeaderToken = "METHOD MAPPING";
    public const string EndHeaderToken = "*/";
    public const string KeyValueSeparator = ":";
}
