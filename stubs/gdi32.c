/*
 * Stand-in for the three functions of Windows' gdi32 that Shared.FontGlyphSet calls, SelectObject,
 * GetFontUnicodeRanges and DeleteObject, written from that caller for Mono on Linux, where there is
 * no GDI.
 * Under Mono, Graphics.GetHdc() hands out libgdiplus' GpGraphics pointer as the HDC and
 * Font.ToHfont() the GpFont pointer as the HFONT. The code points are those fontconfig gives for
 * the font's family. Shared.dll.config maps gdi32.dll onto this library.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <fontconfig/fontconfig.h>

#define LF_FACESIZE 32
#define MAX_SELECTIONS 64
#define HGDI_ERROR ((void *) -1)
#define UTF16_ENDIAN (__BYTE_ORDER__ == __ORDER_BIG_ENDIAN__ ? FcEndianBig : FcEndianLittle)

/* libgdiplus ships no header: the three calls made here. */
int GdipGetFamily(void *font, void **family);
int GdipGetFamilyName(const void *family, uint16_t name[LF_FACESIZE], uint16_t language);
int GdipDeleteFontFamily(void *family);

/* The object selected into each DC; a slot whose obj is NULL is free. */
static struct { void *hdc; void *obj; } selected[MAX_SELECTIONS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The slot of hdc; with add set, a free slot for it when it has none. Called under lock. */
static void **slot(void *hdc, int add)
{
	int i, free = -1;

	for (i = 0; i < MAX_SELECTIONS; i++) {
		if (selected[i].obj && selected[i].hdc == hdc)
			return &selected[i].obj;
		if (!selected[i].obj && free < 0)
			free = i;
	}
	if (!add || free < 0)
		return NULL;
	selected[free].hdc = hdc;
	return &selected[free].obj;
}

void *SelectObject(void *hdc, void *obj)
{
	void **s, *old = HGDI_ERROR;

	pthread_mutex_lock(&lock);
	s = slot(hdc, 1);
	if (s) {
		old = *s;
		*s = obj;
	}
	pthread_mutex_unlock(&lock);
	return old;
}

/* Under Mono the HFONT is the Font's own GpFont, which the Font frees, so nothing is released here.
 * As in GDI, an object that is still selected into a DC is not deleted. */
int DeleteObject(void *obj)
{
	int i, inUse = 0;

	pthread_mutex_lock(&lock);
	for (i = 0; i < MAX_SELECTIONS; i++)
		if (selected[i].obj == obj)
			inUse = 1;
	pthread_mutex_unlock(&lock);
	return obj && !inUse;
}

/* Writes a GLYPHSET for the code points of charset in U+0000..U+FFFF to out, when out is not NULL,
 * and returns its size: DWORD cbThis, flAccel, cGlyphsSupported, cRanges, then WCRANGE[cRanges]. */
static uint32_t glyphset(const FcCharSet *charset, unsigned char *out)
{
	FcChar32 map[FC_CHARSET_MAP_SIZE], next, base, bit, code, end = 0;
	uint32_t header[4] = { 0, 0, 0, 0 };
	uint16_t range[2] = { 0, 0 }; /* WCRANGE: wcLow, cGlyphs */

	for (base = FcCharSetFirstPage(charset, map, &next); base != FC_CHARSET_DONE && base < 0x10000;
	     base = FcCharSetNextPage(charset, map, &next))
		for (bit = 0; bit < 256; bit++) {
			if (!(map[bit / 32] & (1U << (bit % 32))))
				continue;
			code = base + bit;
			if (header[3] == 0 || code != end) {
				range[0] = (uint16_t) code;
				range[1] = 0;
				header[3]++;
			}
			range[1]++;
			header[2]++;
			end = code + 1;
			if (out)
				memcpy(out + sizeof header + sizeof range * (header[3] - 1), range, sizeof range);
		}
	header[0] = sizeof header + sizeof range * header[3];
	if (out)
		memcpy(out, header, sizeof header);
	return header[0];
}

uint32_t GetFontUnicodeRanges(void *hdc, void *lpgs)
{
	uint16_t name[LF_FACESIZE] = { 0 };
	FcChar8 family[LF_FACESIZE * 4 + 1];
	FcChar32 c;
	FcPattern *pattern, *match;
	FcCharSet *charset;
	FcResult result;
	void **s, *font, *fontFamily;
	int status, i, n = 0, k;
	uint32_t size = 0;

	pthread_mutex_lock(&lock);
	s = slot(hdc, 0);
	font = s ? *s : NULL;
	pthread_mutex_unlock(&lock);
	if (!font || GdipGetFamily(font, &fontFamily) != 0)
		return 0;
	status = GdipGetFamilyName(fontFamily, name, 0);
	GdipDeleteFontFamily(fontFamily);
	if (status != 0)
		return 0;

	for (i = 0; i < (int) sizeof name && (k = FcUtf16ToUcs4((const FcChar8 *) name + i, UTF16_ENDIAN, &c,
	                                                         (int) sizeof name - i)) > 0 && c; i += k)
		n += FcUcs4ToUtf8(c, family + n);
	family[n] = 0;

	pattern = FcPatternBuild(NULL, FC_FAMILY, FcTypeString, family, (char *) NULL);
	if (!pattern)
		return 0;
	FcConfigSubstitute(NULL, pattern, FcMatchPattern);
	FcDefaultSubstitute(pattern);
	match = FcFontMatch(NULL, pattern, &result);
	FcPatternDestroy(pattern);
	if (!match)
		return 0;
	if (FcPatternGetCharSet(match, FC_CHARSET, 0, &charset) == FcResultMatch)
		size = glyphset(charset, lpgs);
	FcPatternDestroy(match);
	return size;
}
