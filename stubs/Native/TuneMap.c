/* Stand-in for TuneMap.dll, the proofer's library that maps a proof tone curve file (.tuv) to
 * the five curves of a tone curve set (cyan, magenta, yellow, black, tone: 256 values each in
 * values[]) and their control points (80 each in ctrlPoints[], x,y pairs ending at -1). The
 * proofer's file format cannot be had: every curve maps to the linear ramp (value i at i percent,
 * 0..100) with its two end points as control points. */
void DoMap(const char *path, int i, int j, int curveType, float *values, int *ctrlPoints)
{
    int c, k;
    (void)path; (void)i; (void)j; (void)curveType;
    for (c = 0; c < 5; c++) {
        for (k = 0; k <= 100; k++)
            values[c * 256 + k] = (float)k;
        ctrlPoints[c * 80 + 0] = 0;
        ctrlPoints[c * 80 + 1] = 0;
        ctrlPoints[c * 80 + 2] = 100;
        ctrlPoints[c * 80 + 3] = 100;
        ctrlPoints[c * 80 + 4] = -1;
    }
}
