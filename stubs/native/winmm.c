/*
 * Stand-in for the Windows OS library winmm.dll (Windows Multimedia API).
 * It is NOT part of the RALLAREN product: it only lets the managed code that
 * P/Invokes winmm.dll load and run on Linux for development and tests.
 */
#if defined(__i386__)
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif
#define EXPORT __attribute__((visibility("default")))

/* Number of waveform-audio output devices; the stand-in reports one. */
EXPORT int WINAPI waveOutGetNumDevs(void)
{
    return 1;
}
