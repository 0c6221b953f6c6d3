/*
 * Declares the enumerations shared across the recorder: drawing-area move and resize handles,
 * recording and capture outcomes, location, title-edit, site, login and website-action results,
 * and the AMF0 type markers the FLV reader switches on.
 */
namespace ScreencastRecorder
{
    /// <summary>
    /// Resize values act as edge bits: up 8, right 4, left 2, bottom 1. Corners are sums, so
    /// upper-left is 10 = 8 + 2 and bottom-right is 5 = 4 + 1. MoveAll is 0 and None is 16, outside
    /// those bits.
    /// </summary>
    public enum MoveStates
    {
        //used to move the drawing area around
        MoveAll = 0,

        //used to resize
        ResizeUL = 10,
        ResizeU = 8,
        ResizeUR = 12,
        ResizeR = 4,
        ResizeBR = 5,
        ResizeB = 1,
        ResizeBL = 3,
        ResizeL = 2,
        None = 16
    }

    public enum DrawAreaStates
    {
        Choosing,
        Record,
        Pause,
        Stop
    }

    public enum CaptureEndState
    {
        None,
        CaptureComplete,
        CaptureDiscarded,
        CaptureRestart
    }

    public enum SetLocResults
    {
        Failed,
        MovedOnly,
        Sucess
    }

    public enum TitleEditResults
    {
        None,
        Save,
        Delete
    }

    public enum Sites
    {
        Alpha,
        Prod
    }

    enum LoginStates
    {
        LoggedIn,
        NotLoggedIn
    }

    public enum WebsiteActions
    {
        none,
        die,
        message,
        noUpload,
        unknown
    }

    public enum FlvBlockTypes
    {
        NUMBER = 0x00,
        BOOL = 0x01,
        STRING = 0x02,
        OBJECT = 0x03,
        NULL = 0x05,
        UNDEFINED = 0x06,
        REFERENCE = 0x07,
        MIXEDARRAY = 0x08,
        END_OF_OBJECT = 0x09,
        ARRAY = 0x0a,
        DATE = 0x0b,
        UNSUPPORTED = 0x0d
    }


}
