/*
 * Helpers that walk a DirectShow filter's pins, either by index through DsFindPin or through an
 * IEnumPins enumerator, query each pin's info and release COM references as they go.
 * GetUnconnectedPin returns the first pin of a given direction that has no peer, and
 * ConnectFilters uses it to join an output pin to a destination filter through the graph builder.
 * GetPinByKeyword matches unconnected pins by name.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace ScreencastRecorder
{
    internal static class FilterPinUtil
    {
        public static IPin AllPinNames(IBaseFilter vSource)
        {
            int hr, iNumPins;
            IEnumPins pinEnum;
            PinInfo pinfo;
            IPin pRet = null;
            IPin[] pins = new IPin[1];

            if (vSource == null)
            {
                return null;
            }

            hr = vSource.EnumPins(out pinEnum);
            DsError.ThrowExceptionForHR(hr);

            try
            {
                // Next returns a non-negative S_FALSE with iNumPins set to 0 once the pins run
                // out, so the count check is what ends the loop; a failing HRESULT ends it too.
                while (pinEnum.Next(1, pins, out iNumPins) >= 0 && iNumPins == 1)
                {
                    hr = pins[0].QueryPinInfo(out pinfo);
                    DsError.ThrowExceptionForHR(hr);

                    PrintPinInfo(pins[0], true);

                    Marshal.ReleaseComObject(pins[0]);
                    // FreePinInfo releases the filter reference that QueryPinInfo stores in the
                    // struct.
                    DsUtils.FreePinInfo(pinfo);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(pinEnum);
            }
            return pRet;
        }

        public static IPin GetPinByKeyword(IBaseFilter fil, string keyword)
        {
            var index = 0;
            
            while (true)
            {
                // The index counts only unconnected pins, so 0, 1, 2 walk them in order and null
                // means the last one has been passed.
                var pin = DsFindPin.ByConnectionStatus(fil, PinConnectedStatus.Unconnected, index);
                
                if (pin == null)
                    return null;

                PinInfo pinInfo;
                pin.QueryPinInfo(out pinInfo);
                DsUtils.FreePinInfo(pinInfo);
                // Both sides are lowered, so the keyword "capture" matches a pin named "Video
                // Capture"; the matched pin is returned to the caller unreleased.
                if (pinInfo.name.ToLower().Contains(keyword.ToLower()))
                    return pin;

                index++;
            }
        }

        public static void PrintUnconnectedPinNames(IBaseFilter fil)
        {
            var index = 0;
            while (true)
            {
                var pin = DsFindPin.ByConnectionStatus(fil, PinConnectedStatus.Unconnected, index);
                if (pin == null)
                {
                    return;
                }

                PinInfo pinInfo;
                pin.QueryPinInfo(out pinInfo);
                DsUtils.FreePinInfo(pinInfo);
                Marshal.ReleaseComObject(pin);
                index++;
            }
        }

        public static void ConnectFilters(IGraphBuilder pGraph, IPin pOut, IBaseFilter pDest)
        {
            var pIn = GetUnconnectedPin(pDest, PinDirection.Input);

            // IGraphBuilder.Connect may insert intermediate filters between the two pins if they
            // cannot connect directly.
            pGraph.Connect(pOut, pIn);
        }

        public static void PrintPinInfo(IPin pin, bool followPins)
        {
            PinInfo pInfo; // This struct contains a BaseFilter and a string name
            pin.QueryPinInfo(out pInfo);
            FilterInfo fInfo; // This struct contains a string name
            pInfo.filter.QueryFilterInfo(out fInfo);
            DsUtils.FreePinInfo(pInfo);

            if (followPins)
            {
                IPin next;
                pin.ConnectedTo(out next);
                if (next == null)
                {
                    return;
                }

                // Passing false stops the recursion, so only the pin and its direct peer are
                // visited.
                PrintPinInfo(next, false);
                Marshal.ReleaseComObject(next);
                return;
            }
        }

        public static IPin GetUnconnectedPin(IBaseFilter pFilter, PinDirection PinDir)
        {
            var count = 0;

            while (true)
            {
                // The count indexes pins of this direction only; connected pins are released and
                // skipped until an unconnected one or null comes back.
                IPin pin = DsFindPin.ByDirection(pFilter, PinDir, count);
                if (pin == null)
                {
                    return null;
                }

                IPin ppPin = null;
                pin.ConnectedTo(out ppPin);    // See if the pin is connected
                if (ppPin == null)
                {
                    return pin;
                }

                Marshal.ReleaseComObject(ppPin);
                Marshal.ReleaseComObject(pin);
                count++;
            }
        }

    }
}
