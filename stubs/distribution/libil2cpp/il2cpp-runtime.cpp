// Stand-in for the runtime (libil2cpp): keeps the registered assemblies in collector memory, and
// reads the metadata file from the data folder next to the executable.
#include <cstdio>
#include <string>
#include "il2cpp-api.h"
#include "gc.h"
#include "Baselib.h"
#include "../external/zlib-unity/zlib.h"

// The build passes the data folder as a bare path (IL2CPP_DEFAULT_DATA_DIR_PATH=Data).
#define IL2CPP_STRINGIFY2(x) #x
#define IL2CPP_STRINGIFY(x) IL2CPP_STRINGIFY2(x)
#ifdef IL2CPP_DEFAULT_DATA_DIR_PATH
#define IL2CPP_DATA_DIR IL2CPP_STRINGIFY(IL2CPP_DEFAULT_DATA_DIR_PATH)
#else
#define IL2CPP_DATA_DIR "Data"
#endif

namespace
{
    struct AssemblyNode
    {
        const char* name;
        AssemblyNode* next;
    };

    AssemblyNode* s_First;
    AssemblyNode** s_Last = &s_First;
}

void il2cpp_register_assembly(const char* name)
{
    AssemblyNode* node = static_cast<AssemblyNode*>(GC_malloc(sizeof(AssemblyNode)));
    node->name = name;
    *s_Last = node;
    s_Last = &node->next;
}

int il2cpp_init(const char* executablePath)
{
    std::printf("runtime stand-in on %s\n", Baselib_PlatformName());
    for (AssemblyNode* node = s_First; node != nullptr; node = node->next)
        std::printf("assembly: %s\n", node->name);

#ifdef __EMSCRIPTEN__
    // The build preloads the data folder at /Data/ of the virtual file system.
    (void)executablePath;
    std::string path = "/Data/Metadata/global-metadata.dat";
#else
    std::string path = executablePath;
    path = path.substr(0, path.find_last_of('/') + 1) + IL2CPP_DATA_DIR "/Metadata/global-metadata.dat";
#endif
    std::string metadata;
    if (FILE* file = std::fopen(path.c_str(), "rb"))
    {
        char buffer[4096];
        for (size_t read; (read = std::fread(buffer, 1, sizeof(buffer), file)) > 0;)
            metadata.append(buffer, read);
        std::fclose(file);
        unsigned long checksum = adler32(1, reinterpret_cast<const unsigned char*>(metadata.data()), static_cast<unsigned int>(metadata.size()));
        std::printf("metadata: %s (%zu bytes, adler32 %08lx)\n", path.c_str(), metadata.size(), checksum);
    }
    else
    {
        std::printf("metadata: none at %s\n", path.c_str());
    }
    std::printf("collector heap: %zu bytes\n", GC_get_heap_size());
    return 0;
}
