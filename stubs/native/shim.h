/* Shared by the native stand-ins in this folder. Each library lists its exports once as
   X(return type, name, (parameters), (arguments)); every export forwards to the C# stand-in
   (stubs/PWWrapper/Exports.cs) that registered itself under the same name through
   shim_register when it loaded. Until then an export answers 0. */
#include <stdint.h>
#include <string.h>

#define SHIM_PTR(ret, name, params, args) static ret (*p_##name) params;
#define SHIM_FWD(ret, name, params, args) ret name params { return p_##name ? p_##name args : (ret)0; }
#define SHIM_REG(ret, name, params, args) if (strcmp(n, #name) == 0) { *(void **)&p_##name = f; return 1; }
#define SHIM_LIBRARY(LIST) LIST(SHIM_PTR) LIST(SHIM_FWD) \
    int shim_register(const char *n, void *f) { LIST(SHIM_REG) return 0; }
