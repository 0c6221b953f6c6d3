/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
using DirectShowLib;

namespace ScreencastRecorder
{
    class FlvFilter
    {

        public FlvFilter()
        {
        }
    }

}
