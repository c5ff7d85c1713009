/*
 * Stand-in for the native vpcore.dll (the maker's virtual-pixel library, which can't be had).
 * FastConvert does the same virtual-pixel conversion as 007's managed math
 * (MessageBuilder.5.cs CalcPixel/VPWorker): a width x height frame of 32-bit pixels becomes
 * (width/2) x (height/2) pixels of 4 bytes (A, G, B, R), each channel the mean of four
 * neighbours taken through the 8-to-16-bit gamma table and mapped back by searching that table
 * as FrameHelper.i16to8GammaLookup does. The reverse table is taken but not needed for that.
 * Built by .ci/run into libvpcore.so, which Mono's DllImport("vpcore.dll") finds.
 */
#include <stdint.h>

static uint32_t back(const int32_t *gamma, uint32_t value)
{
    /* Array.BinarySearch over the rising 256-entry table; on a miss, the next higher entry. */
    int lo = 0, hi = 255;
    while (lo <= hi) {
        int i = lo + ((hi - lo) >> 1);
        uint32_t v = (uint32_t)gamma[i];
        if (v == value) return (uint32_t)i;
        if (v < value) lo = i + 1; else hi = i - 1;
    }
    return (uint32_t)lo;
}

#define B2(p) (((p) >> 16) & 0xFF)
#define B1(p) (((p) >> 8) & 0xFF)
#define B0(p) ((p) & 0xFF)
#define G(v) ((uint32_t)gamma[v])

static uint32_t calc_pixel(const int32_t *gamma, uint32_t ul, uint32_t t, uint32_t ur, uint32_t l,
                           uint32_t c, uint32_t r, uint32_t bl, uint32_t b, uint32_t br)
{
    uint32_t red = back(gamma, (G(B2(c)) + G(B2(r)) + G(B2(b)) + G(B2(br))) >> 2);
    uint32_t green = back(gamma, (G(B1(bl)) + G(B1(bl)) + G(B1(c)) + G(B1(b))) >> 2);
    uint32_t blue = back(gamma, (G(B0(t)) + G(B0(c)) + G(B0(ur)) + G(B0(r))) >> 2);
    uint32_t alpha = back(gamma, (G(B2(ul)) + G(B2(l)) + G(B2(t)) + G(B2(c))) >> 2);
    return ((alpha & 0xFF) << 24) | ((green & 0xFF) << 16) | ((blue & 0xFF) << 8) | (red & 0xFF);
}

void FastConvert(int width, int height, const uint32_t *src, uint8_t *dst,
                 const int32_t *gamma, const int32_t *reverseGamma)
{
    int out = 0;
    (void)reverseGamma;
    for (int y = 0; y + 1 < height; y += 2) {
        for (int x = 0; x + 1 < width; x += 2) {
            int cur = y * width + x, top = (y - 1) * width + x, bot = (y + 1) * width + x;
            int tl = top - 1, tr = top + 1, bl = bot - 1, br = bot + 1, l = cur - 1, r = cur + 1;
            if (top < 0) top = cur;
            if (x == 0) l = cur;
            if (tl < 0 || x == 0) tl = l;
            if (x == width - 1) r = cur;
            if (tr < 0 || x == width - 1) tr = r;
            if (y == height - 1) bot = cur;
            if (x == 0 || y == height - 1) bl = l;
            if (x == width - 1) br = r;
            uint32_t p = calc_pixel(gamma, src[tl], src[top], src[tr], src[l], src[cur], src[r],
                                    src[bl], src[bot], src[br]);
            dst[out++] = (uint8_t)(p >> 24);
            dst[out++] = (uint8_t)(p >> 16);
            dst[out++] = (uint8_t)(p >> 8);
            dst[out++] = (uint8_t)p;
        }
    }
}
