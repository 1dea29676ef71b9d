/* Stand-in for TuneMap.dll, the proofer's library that maps a proof tone curve file (.tuv) to
 * the five curves of a tone curve set (cyan, magenta, yellow, black, tone: 256 values each in
 * values[]) and their control points (80 each in ctrlPoints[], x,y pairs ending at -1). The
 * proofer's file format cannot be had, so no file can be read: DoMap, which returns nothing,
 * raises an IOException in the Mono runtime that calls it (the caller's error path). */
typedef struct _MonoException MonoException;
extern MonoException *mono_get_exception_io(const char *msg);
extern void mono_raise_exception(MonoException *ex);

void DoMap(const char *path, int i, int j, int curveType, float *values, int *ctrlPoints)
{
    (void)i; (void)j; (void)curveType; (void)values; (void)ctrlPoints;
    mono_raise_exception(mono_get_exception_io("TuneMap cannot read the proof tone curve file (its format cannot be had)"));
}
