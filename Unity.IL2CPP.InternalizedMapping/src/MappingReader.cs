using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NiceIO;
using Unity.IL2CPP.Common;

namespace Unity.IL2CPP.InternalizedMapping;

public class MappingReader
{
    /// <summary>
    /// Wraps the reader so overload scanning can read ahead and later hand back the lines it didn't
    /// consume.
    /// </summary>
    public class StreamReaderWrapper(StreamReader reader) : IDisposable
    {
        private StreamReader reader = reader;

        // Adds new reads to the peeked lines queue without removing lines
        private bool _peekMode = false;
        /// <summary>
        /// In peek mode, lines read are queued as well as returned. Outside it, queued lines are
        /// served first, oldest first, before the stream.
        /// </summary>
        private Queue<string> _peekedLines = new Queue<string>();

        public void SetPeekMode()
        {
            _peekMode = true;
        }

        public void ResetPeekMode()
        {
            _peekMode = false;
        }

        public void FastForward()
        {
            // Leaves the first method header and grabs
            // the rest of the lines we've read
            while (_peekedLines.Count > 1)
                _peekedLines.Dequeue();
        }

        public void ClearPeekedLines()
        {
            _peekedLines.Clear();
        }

        public bool EndOfStream
        {
            get
            {
                // In peek mode, queued lines are already returned to the caller, so only the
                // underlying stream counts.
                if (_peekMode)
                    return reader.EndOfStream;

                // Outside peek mode, the stream is not finished while queued lines remain to be
                // replayed.
                return reader.EndOfStream && _peekedLines.Count == 0;
            }
        }

        public string ReadLine()
        {
            if (_peekMode)
            {
                string peekedLine = reader.ReadLine();
                // A null at end of stream is returned but not queued, so replay never yields null.
                if (peekedLine != null)
                    _peekedLines.Enqueue(peekedLine);
                return peekedLine;
            }
            else if (_peekedLines.Count > 0)
            {
                return _peekedLines.Dequeue();
            }

            return reader.ReadLine();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    private readonly MappingReaderOptions _options;

    public MappingReader() : this(MappingReaderOptions.Default)
    {
    }

    public MappingReader(MappingReaderOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// Map keys must be unique across every file in the tree. A duplicate Method and AssemblyName
    /// pair makes Dictionary.Add throw.
    /// </summary>
    public MappingReaderResults ReadMapping(NPath directory)
    {
        Dictionary<MappingKey, MappingData> dictionary = new Dictionary<MappingKey, MappingData>();
        MappingOrderingTable orderingTable = new MappingOrderingTable();

        List<NPath> filesWithMappings = new List<NPath>();
        List<NPath> filesWithoutMappings = new List<NPath>();

        foreach (NPath file in FilesToRead(directory))
        {
            // Paths are relative to the parent of the scanned folder, so they start with the
            // folder's own name. Forward slashes keep keys the same on every platform.
            string relativeSourcePath = file.RelativeTo(directory.Parent).ToString(SlashMode.Forward);
            FileOrderingTable fileOrderingTable = new FileOrderingTable();
            MappingData[] mappings = ParseFile(file, relativeSourcePath);
            if (mappings.Length == 0)
            {
                filesWithoutMappings.Add(file);
                continue;
            }
            filesWithMappings.Add(file);

            for (int i = 0; i < mappings.Length; i++)
            {
                MappingData mapping = mappings[i];
                dictionary.Add(mapping.Key, mapping);
                // The index is the mapping's position within its file. A file that repeats a
                // Method in another assembly would make this Add throw.
                fileOrderingTable.Add(mapping.Key.Method, i);
            }

            // Files with no mappings get no ordering entry.
            orderingTable.Add(relativeSourcePath, fileOrderingTable);
        }

        return new MappingReaderResults
        {
            Table = new MappingTable(dictionary),
            OrderingTable = orderingTable,
            FilesWithMappings = filesWithMappings.AsReadOnly(),
            FilesWithoutMappings = filesWithoutMappings.AsReadOnly()
        };
    }

    /// <summary>
    /// Same scan as ReadMapping but without ordering or per-file lists.
    /// </summary>
    public MappingTable ReadMappingLightWeight(NPath directory)
    {
        Dictionary<MappingKey, MappingData> dictionary = new Dictionary<MappingKey, MappingData>();

        foreach (NPath file in FilesToRead(directory))
        {
            string relativeSourcePath = file.RelativeTo(directory.Parent).ToString(SlashMode.Forward);

            foreach (MappingData fileData in ParseFile(file, relativeSourcePath))
            {
                dictionary.Add(fileData.Key, fileData);
            }
        }

        return new MappingTable(dictionary);
    }

    public MappingData[] ParseFile(NPath file, string relativeSourcePath)
    {
        using StreamReaderWrapper reader = new StreamReaderWrapper(new StreamReader(file));
        return ReadUntilEnd(reader, relativeSourcePath).ToArray();
    }

    private static IEnumerable<NPath> FilesToRead(NPath directory)
    {
        // Recursive, and only files whose extension is exactly ".h" are read.
        return directory.Files(true).Where((f) => f.ExtensionWithDot == ".h");
    }

    private IEnumerable<MappingData> ReadUntilEnd(StreamReaderWrapper reader, string relativeSourcePath)
    {
        while (!reader.EndOfStream)
        {
            if (TryParseUntilMappingFound(reader, relativeSourcePath, out MappingData data))
            {
                yield return data;
            }
        }
    }

    /// <summary>
    /// Consumes the stream one line or block at a time until a mapping is produced or input ends.
    /// </summary>
    public bool TryParseUntilMappingFound(
        StreamReaderWrapper reader,
        string relativeSourcePath,
        out MappingData data)
    {
        while (!reader.EndOfStream)
        {
            if (TryParseMapping(reader, relativeSourcePath, out data))
                return true;
        }

        data = null;
        return false;
    }

    public bool FindHeaderStart(StreamReaderWrapper reader)
    {
        if (reader.EndOfStream)
            return false;

        // Each call consumes at least one line, which is what keeps the callers' loops moving
        // forward.
        string line = reader.ReadLine();
        if (line == null)
            return false;

        // Start of the header not found
        string trimmedLine = line.TrimStart();
        if (!trimmedLine.StartsWith("/*"))
            return false;

        if (!trimmedLine.Contains(FormatConstants.BeginHeaderToken))
        {
            // A plain comment closed on its opening line holds no mapping.
            if (trimmedLine.Substring(2).Contains(FormatConstants.EndHeaderToken))
                return false;

            bool foundMappingLine = false;

            while (!reader.EndOfStream)
            {
                line = reader.ReadLine();

                // Skip empty lines
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                string currentLine = line.TrimStart();
                if (currentLine.StartsWith(FormatConstants.BeginHeaderToken))
                {
                    foundMappingLine = true;
                    break;
                }

                // A plain comment block ends on the first line that holds its end token, so later
                // text is not mistaken for a mapping.
                if (currentLine.Contains(FormatConstants.EndHeaderToken))
                    break;
            }

            if (!foundMappingLine)
                return false;
        }

        return true;
    }

    public void TryGetMethodMapping(StreamReaderWrapper reader, Dictionary<string, string> dataTable)
    {
        string line = "";
        while (!reader.EndOfStream)
        {
            line = reader.ReadLine();
            // If an empty line or whitespace we will skip
            if (string.IsNullOrWhiteSpace(line))
                continue;

            //Parse the line Trim all outside whitespace 
            string sanitizedLine = line.Trim();
            //  If the end metadata tag is found return;             
            if (sanitizedLine.StartsWith(FormatConstants.EndHeaderToken))
            {
                break;
            }

            bool endTagFound = sanitizedLine.EndsWith(FormatConstants.EndHeaderToken);
            // We remove the EndTag outside of the loop to read as much data as possible if found inline.
            if (endTagFound)
            {
                sanitizedLine = sanitizedLine.Substring(0,  sanitizedLine.Length - FormatConstants.EndHeaderToken.Length);
            }

            int notationIndex = sanitizedLine.IndexOf(FormatConstants.KeyValueSeparator, StringComparison.InvariantCulture);
            // Every non-blank line inside the block must hold the separator, so free-text comment
            // lines make the parse throw.
            if (notationIndex < 0)
                throw new ArgumentException($"Could not find separator in line.\n{line}");

            string key = sanitizedLine.Substring(0, notationIndex).Trim();
            // Skips two characters after the separator, which expects one space after the colon as
            // in "Method: X".
            string value = sanitizedLine.Substring(notationIndex + 2).Trim();
            dataTable[key] = value;

            if (endTagFound)
                break;
        }
    }

    /// <summary>
    /// When the line is a template prefix, the signature is taken from the next line and the prefix
    /// is returned separately.
    /// </summary>
    public void TryGetSignature(
        StreamReaderWrapper reader,
        ref string nativeSignatureLine,
        out string templatedLine)
    {
        if (string.IsNullOrEmpty(nativeSignatureLine))
            throw new ArgumentException("Expected native signature to follow the header but found a blank line");

        templatedLine = null;

        // Only the exact spelling "template<" is recognized; "template <" with a space is treated
        // as the signature itself.
        if (nativeSignatureLine.Trim().StartsWith("template<"))
        {
            templatedLine = nativeSignatureLine;
            nativeSignatureLine = reader.ReadLine();

            if (string.IsNullOrEmpty(nativeSignatureLine))
                throw new ArgumentException("Expected native signature to follow the header but found a blank line");
        }
    }

    /// <summary>
    /// The brace must sit on its own line after the signature. Depth counts only lines that start
    /// with a brace, so "{ }" on one line or a brace later in a line does not change it.
    /// </summary>
    public void TryBuildNativeFunction(
        StreamReaderWrapper reader,
        bool readNativeFunction,
        string templatedLine,
        string nativeSignatureLine,
        ref StringBuilder nativeFunctionBuilder,
        out bool foundEndOfMethod)
    {
        //Validate the open brace line
        string line = reader.ReadLine();
        if (string.IsNullOrEmpty(line) || !IsOpenBraceLine(line))
            throw new ArgumentException("Expected opening brace after header");

        int braceDepth = 1;

        if (readNativeFunction)
        {
            // The reference may arrive null, and callers keep the builder this creates.
            nativeFunctionBuilder ??= new StringBuilder();

            // Write the template prefix if round trip mode
            if (templatedLine != null)
                nativeFunctionBuilder.Append($"{templatedLine}\n");

            nativeFunctionBuilder.Append($"{nativeSignatureLine}\n");
            nativeFunctionBuilder.Append($"{line}\n");
        }

        foundEndOfMethod = false;

        while (!reader.EndOfStream)
        {
            line = reader.ReadLine();

            // Add the `line` to the native implementation
            // until we hit the end brace for the function
            if (readNativeFunction)
                nativeFunctionBuilder.Append($"{line}\n");

            // Checked after appending so blank lines stay in the captured body.
            if (string.IsNullOrEmpty(line))
                continue;

            if (IsOpenBraceLine(line))
                braceDepth += 1;

            if (IsEndBraceLine(line))
                braceDepth -= 1;

            // Found ending brace for the method implementation
            if (braceDepth == 0)
            {
                foundEndOfMethod = true;
                break;
            }
        }
    }

    /// <summary>
    /// Reads ahead for further declarations and definitions that belong to the same mapping, until
    /// the next comment block or an enclosing closing brace. Lines it did not consume are replayed
    /// afterwards.
    /// </summary>
    public void TryBuildOverloads(StreamReaderWrapper reader, bool readNativeFunction, ref StringBuilder nativeFunctionBuilder)
    {
        string line = null;
        StringBuilder overloadBuilder = null;

        reader.SetPeekMode();

        while (!reader.EndOfStream)
        {
            // Only build if we need the native function implementation
            if (readNativeFunction)
            {
                overloadBuilder ??= new StringBuilder();
            }

            // Peek next line
            line = reader.ReadLine();

            // If an empty line or whitespace we will continue
            // but add a new line when in round trip mode to
            // maintain file format
            if (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith("//"))
            {
                // Blank and "//" lines are buffered and written only if a later overload is found,
                // so trailing blanks before the next header are dropped.
                if (readNativeFunction)
                    overloadBuilder.Append($"{line}\n");

                continue;
            }

            // Don't peek or keep track of lines if
            // this is not a overload or signature we're looking for
            if (line.Trim().StartsWith("/*") || IsEndBraceLine(line))
            {
                // The stopping line must be read again by the next header search, so it stays
                // queued.
                reader.FastForward();
                break;
            }

            // Determine if this line is a signature and
            // if it's templated.
            string peekedLine = line;
            TryGetSignature(reader, ref peekedLine, out string templatedLine);

            // This is a declaration not a function
            // Save this line and continue peeking
            if (peekedLine.EndsWith(";"))
            {
                if (readNativeFunction)
                {
                    // Write the template prefix if round trip mode
                    if (!string.IsNullOrWhiteSpace(templatedLine))
                        overloadBuilder.Append($"{templatedLine}\n");

                    overloadBuilder.Append($"{peekedLine}\n");

                    // Buffered blank and comment lines go out together with the declaration they
                    // precede.
                    nativeFunctionBuilder.Append($"{overloadBuilder}");
                    overloadBuilder = null;
                }

                continue;
            }

            TryBuildNativeFunction(reader, readNativeFunction, templatedLine, peekedLine, ref overloadBuilder, out bool foundEndOfMethod);

            // Found ending brace for the method implementation
            if (foundEndOfMethod && readNativeFunction)
            {
                nativeFunctionBuilder.Append($"{overloadBuilder}");
                overloadBuilder = null;
            }
        }

        // At end of input nothing remains to replay. Clearing also stops EndOfStream from
        // reporting queued lines afterwards.
        if (reader.EndOfStream)
            reader.ClearPeekedLines();

        // unset peek mode so we can continue reading from where we left off
        reader.ResetPeekMode();
    }

    /// <summary>
    /// Returns false both when no header is at the current line and when OnlyReadEnabled skips a
    /// commented-out function. Either way, reading has advanced.
    /// </summary>
    public bool TryParseMapping(StreamReaderWrapper reader, string relativeSourcePath, out MappingData data)
    {
        data = null;

        // Adds the start of the header comment
        // and consumes any data before it
        if (!FindHeaderStart(reader))
            return false;

        Dictionary<string, string> dataTable = new Dictionary<string, string>();
        TryGetMethodMapping(reader, dataTable);

        // The signature must follow the header directly, with no blank line, or TryGetSignature
        // throws.
        string line = reader.ReadLine();

        TryGetSignature(reader, ref line, out string templatedLine);

        // Note: this does not parse multi-line function signatures
        string nativeFunctionName = ParseNativeFunctionNameFromNativeSignatureLine(line);

        // Save implementation only if we're dealing with the native implementation
        bool readNativeFunction = _options.ReadNativeFunctions;
        StringBuilder nativeFunctionBuilder = null;

        // This is a declaration not a function
        // Save the line so we can try peeking for any potential overloads
        if (line.EndsWith(";"))
        {
            if (readNativeFunction)
            {
                nativeFunctionBuilder = new StringBuilder();

                if (!string.IsNullOrWhiteSpace(templatedLine))
                    nativeFunctionBuilder.Append($"{templatedLine}\n");

                nativeFunctionBuilder.Append($"{line}\n");
            }

            TryBuildOverloads(reader, readNativeFunction, ref nativeFunctionBuilder);

            // Now that we've finished reading the native implementation we can hand it off as a single
            // string and let the downstream consumers handle parsing for the needs of their use-case.
            data = MappingData.Create(relativeSourcePath, nativeFunctionName,
                readNativeFunction ? nativeFunctionBuilder.ToString().TrimEnd('\n') : null, dataTable);
            return true;
        }

        // Handle native function reading inside this TryBuildNativeFunction
        TryBuildNativeFunction(reader, readNativeFunction, templatedLine, line, ref nativeFunctionBuilder, out bool foundEndOfMethod);

        // We are "overcounting" the method whenever there's overloads, so we need to add new stuff on
        // This is a bit of a hack, but it's the current solution we got for it.
        TryBuildOverloads(reader, readNativeFunction, ref nativeFunctionBuilder);

        if (!foundEndOfMethod)
            throw new ArgumentException("Failed to find the end of the native method");

        // Don't add the mapping the call site table if this line is commented out.
        // NOTE: This assumes the line doesn't contain this commented out line in a block after the header comment
        if (_options.OnlyReadEnabled && line.TrimStart().StartsWith("//"))
        {
            return false;
        }

        // Now that we've finished reading the native implementation we can hand it off as a single
        // string and let the downstream consumers handle parsing for the needs of their use-case.
        data = MappingData.Create(relativeSourcePath, nativeFunctionName, 
            readNativeFunction ? nativeFunctionBuilder.ToString().TrimEnd('\n') : null, dataTable);

        return true;
    }

    public static bool IsOpenBraceLine(string line)
    {
        // Sanitize any potential comments before meaningful line
        string sanitizedLine = line.TrimStart().TrimStart(new[] {'/','/'}).TrimStart();
        // We only care if the brace is the very first meaningful character to differentiate if statements
        // with one liner braces.
        if (sanitizedLine.StartsWith("{"))
        {
            return true;
        }

        return false;
    }

    public static bool IsEndBraceLine(string line)
    {
        // Sanitize any potential comments before meaningful line
        string sanitizedLine = line.TrimStart().TrimStart(new[] {'/','/'}).TrimStart();
        // We only care if the brace is the very first meaningful character to differentiate if statements
        // with one liner braces. This occurs usually when finding ending parenthesis/brace pairs.
        if (sanitizedLine.StartsWith("}"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// "static int32_t Foo(int x)" gives "Foo". A signature with no "(" makes Substring throw, and
    /// a pointer return like "T* Foo(" keeps no star because the split is on the last space.
    /// </summary>
    public static string ParseNativeFunctionNameFromNativeSignatureLine(string line)
    {
        int indexOfFirstParen = line.IndexOf('(');
        string beforeParams = line.Substring(0, indexOfFirstParen);
        int lastWhitespaceBeforeFunctionName = beforeParams.LastIndexOf(' '); 
        
        return beforeParams.Substring(lastWhitespaceBeforeFunctionName+1);
    }
}
