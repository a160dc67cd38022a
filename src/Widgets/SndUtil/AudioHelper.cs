/*
 * Asks the Windows multimedia library how many waveform output devices are present; a result of
 * zero means there is no audio output device.
 */
using System.Runtime.InteropServices;

namespace RALLAREN.Core.Widgets.SndUtil
{
    public class AudioHelper
    {
        [DllImport("winmm.dll")]
        public static extern int waveOutGetNumDevs();

        public int checkAudioDriverExist()
        {
            return waveOutGetNumDevs();
        }
    }
}
