/* Stand-in for the runtime's API header: the calls the converter stand-in's generated code makes. */
#pragma once

#ifdef __cplusplus
extern "C" {
#endif

/* Records a converted assembly; called once per assembly before il2cpp_init. */
void il2cpp_register_assembly(const char* name);
/* Prints the platform, the registered assemblies and the metadata file found beside the
   executable; returns the process exit code. */
int il2cpp_init(const char* executablePath);

#ifdef __cplusplus
}
#endif
