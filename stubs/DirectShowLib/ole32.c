/* Stand-in for Windows' ole32.dll under mono: CoCreateInstance hands every creation to the
   managed factory that the DirectShowLib stand-in registers (SetCoCreator). Built as libole32.so
   and found through LD_LIBRARY_PATH. */
typedef int (*creator_t)(const void *clsid, void **ppv);
static creator_t creator;

void SetCoCreator(creator_t c) { creator = c; }

int CoCreateInstance(const void *clsid, void *outer, unsigned ctx, const void *iid, void **ppv)
{
    return creator ? creator(clsid, ppv) : (int)0x80040154; /* REGDB_E_CLASSNOTREG */
}
