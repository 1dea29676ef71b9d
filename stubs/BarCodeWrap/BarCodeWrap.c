/*
 * Stand-in for BarCodeWrap.dll, the native barcode library of the barcode marks (TBarCodeMark in
 * BeldevoBrabetraImpo's CommentMark.cs). GenerateBarCode writes the bars of para.strText as a 24-bit bitmap at
 * strPath, para.nBmpWidth x para.nBmpHeight pixels: Code 128, set C for an even run of digits,
 * set B otherwise, with a quiet zone of 10 modules unless barcodeGenType is BCGT_NoSpace. The
 * text line under the bars is not drawn. Returns 0, or -1 when nothing could be written.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* BarCode_Paramater as the runtime marshals it: strings as char*, bools as one byte each. */
typedef struct {
    const char *strText;
    float nBmpWidth;
    float nBmpHeight;
    const char *strTextShow;
    float nFontSize;
    float nTextHeight;
    float fxDpi;
    float fyDpi;
    char bCheckSum;
    char bShowText;
    char bRealShowText;
    const char *strFontStyle;
    int eShowTextPosition;
    int barcodeGenType;
} BarCode_Paramater;

#define BCGT_NoSpace 3
#define QUIET 10

/* Bar and space widths of the Code 128 symbols 0..105, six modules each. */
static const char *patterns =
    "212222222122222221121223121322131222122213122312132212221213221312231212112232122132"
    "122231113222123122123221223211221132221231213212223112312131311222321122321221312212"
    "322112322211212123212321232121111323131123131321112313132113132311211313231113231311"
    "112133112331132131113123113321133121313121211331231131213113213311213131311123311321"
    "331121312113312311332111314111221411431111111224111422121124121421141122141221112214"
    "112412122114122411142112142211241211221114413111241112134111111242121142121241114212"
    "124112124211411212421112421211212141214121412121111143111341131141114113114311411113"
    "411311113141114131311141411131211412211214211232";
static const char *stop = "2331112";

static int put_symbol(char *mods, int n, const char *w, int len)
{
    int i, k, bar = 1;
    for (i = 0; i < len; i++, bar = !bar)
        for (k = 0; k < w[i] - '0'; k++)
            mods[n++] = (char)bar;
    return n;
}

static void put_le(unsigned char *p, unsigned v, int bytes)
{
    int i;
    for (i = 0; i < bytes; i++)
        p[i] = (unsigned char)(v >> (8 * i));
}

int GenerateBarCode(const char *strPath, const char *strBCName, BarCode_Paramater para)
{
    const char *text = para.strText ? para.strText : "";
    size_t len = strlen(text), i;
    int digits = len > 0 && len % 2 == 0, sum, weight = 1, n = 0, quiet, w, h, x, y, row;
    int *codes;
    char *mods;
    unsigned char header[54], *line;
    FILE *f;
    (void)strBCName;

    for (i = 0; i < len; i++)
        if (text[i] < '0' || text[i] > '9')
            digits = 0;
    codes = malloc(sizeof(int) * (len + 2));
    mods = malloc(11 * (len + 4) + 13 + 2 * QUIET);
    if (!codes || !mods)
        return -1;

    /* Symbol values, then the check symbol: start + sum of position * value, modulo 103. */
    codes[0] = digits ? 105 : 104;
    sum = codes[0];
    for (i = 0; i < len; i += digits ? 2 : 1, weight++) {
        int v = digits ? (text[i] - '0') * 10 + (text[i + 1] - '0') : (unsigned char)text[i] - 32;
        if (v < 0 || v > 95)
            v = 0;
        codes[weight] = v;
        sum += weight * v;
    }
    codes[weight] = sum % 103;

    quiet = para.barcodeGenType == BCGT_NoSpace ? 0 : QUIET;
    memset(mods, 0, quiet);
    n = quiet;
    for (x = 0; x <= weight; x++)
        n = put_symbol(mods, n, patterns + 6 * codes[x], 6);
    n = put_symbol(mods, n, stop, 7);
    memset(mods + n, 0, quiet);
    n += quiet;

    w = (int)(para.nBmpWidth + 0.5f);
    h = (int)(para.nBmpHeight + 0.5f);
    if (w < n)
        w = n;
    if (h < 1)
        h = 1;
    row = (w * 3 + 3) & ~3;
    line = calloc(row, 1);
    f = strPath ? fopen(strPath, "wb") : NULL;
    if (!line || !f) {
        free(codes); free(mods); free(line);
        if (f) fclose(f);
        return -1;
    }
    memset(header, 0, sizeof header);
    header[0] = 'B'; header[1] = 'M';
    put_le(header + 2, 54 + row * h, 4);
    put_le(header + 10, 54, 4);
    put_le(header + 14, 40, 4);
    put_le(header + 18, w, 4);
    put_le(header + 22, h, 4);
    put_le(header + 26, 1, 2);
    put_le(header + 28, 24, 2);
    put_le(header + 34, row * h, 4);
    fwrite(header, 1, sizeof header, f);
    for (x = 0; x < w; x++)
        memset(line + 3 * x, mods[(long)x * n / w] ? 0 : 255, 3);
    for (y = 0; y < h; y++)
        fwrite(line, 1, row, f);
    fclose(f);
    free(codes); free(mods); free(line);
    return 0;
}
