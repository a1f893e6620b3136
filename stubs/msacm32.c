/* Stand-in for Windows' msacm32.dll (Audio Compression Manager), built as libMsacm32.so beside NAudio.dll
 * on machines that are not Windows. It has only what NAudio's Mp3FileReader calls while it opens,
 * repositions and closes a reader; it converts nothing (the program sends the MP3 frames as they are). */
#include <stdint.h>
#include <stdlib.h>

#pragma pack(push, 2)
typedef struct {
    uint16_t format_tag;
    uint16_t channels;
    uint32_t samples_per_sec;
    uint32_t avg_bytes_per_sec;
    uint16_t block_align;
    uint16_t bits_per_sample;
    uint16_t extra_size;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct {
    uint32_t source_bytes_per_sec;
    uint32_t dest_bytes_per_sec;
} STREAM;

#define MMSYSERR_NOERROR 0
#define MMSYSERR_INVALPARAM 11
#define ACM_STREAMSIZEF_DESTINATION 1

int acmFormatSuggest(void *driver, const WAVEFORMATEX *source, WAVEFORMATEX *dest, uint32_t dest_size, uint32_t flags)
{
    if (!source || !dest || dest_size < sizeof(WAVEFORMATEX))
        return MMSYSERR_INVALPARAM;
    dest->format_tag = 1; /* PCM */
    dest->channels = source->channels;
    dest->samples_per_sec = source->samples_per_sec;
    dest->bits_per_sample = 16;
    dest->block_align = source->channels * 2;
    dest->avg_bytes_per_sec = source->samples_per_sec * dest->block_align;
    dest->extra_size = 0;
    return MMSYSERR_NOERROR;
}

int acmStreamOpen(STREAM **stream, void *driver, const WAVEFORMATEX *source, const WAVEFORMATEX *dest,
                  void *filter, uintptr_t callback, uintptr_t instance, uint32_t flags)
{
    if (!stream || !source || !dest || !source->avg_bytes_per_sec || !dest->avg_bytes_per_sec)
        return MMSYSERR_INVALPARAM;
    *stream = malloc(sizeof(STREAM));
    (*stream)->source_bytes_per_sec = source->avg_bytes_per_sec;
    (*stream)->dest_bytes_per_sec = dest->avg_bytes_per_sec;
    return MMSYSERR_NOERROR;
}

int acmStreamSize(STREAM *stream, uint32_t input, uint32_t *output, uint32_t flags)
{
    if (!stream || !output)
        return MMSYSERR_INVALPARAM;
    if (flags & ACM_STREAMSIZEF_DESTINATION)
        *output = (uint64_t)input * stream->source_bytes_per_sec / stream->dest_bytes_per_sec;
    else
        *output = (uint64_t)input * stream->dest_bytes_per_sec / stream->source_bytes_per_sec;
    return MMSYSERR_NOERROR;
}

int acmStreamPrepareHeader(STREAM *stream, void *header, uint32_t flags)
{
    return stream ? MMSYSERR_NOERROR : MMSYSERR_INVALPARAM;
}

int acmStreamUnprepareHeader(STREAM *stream, void *header, uint32_t flags)
{
    return stream ? MMSYSERR_NOERROR : MMSYSERR_INVALPARAM;
}

int acmStreamClose(STREAM *stream, uint32_t flags)
{
    free(stream);
    return MMSYSERR_NOERROR;
}
