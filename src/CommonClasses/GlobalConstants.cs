/*
 * Shared values for the whole application: the product name and version, UI limits (recent-file
 * list size, tag expander height range, imported grid image bounds), node type names, logger
 * limits and the starting values for node sockets. Everything is used statically, without an
 * instance. The type strings are matched as exact, case-sensitive text. Renaming one breaks every
 * comparison, binding parameter or saved diagram that still uses the old text.
 */
using System;

namespace RG.ControlIO.CommonClasses
{
    public static class GlobalConstants
    {
        public const string Product = "ControlIO";    
        public const string ProductVersion = "v1.0.0";
        /// <summary>
        /// Upper bound on how many recent files are listed at once.
        /// </summary>
        public const int RECENTFILESLIST_MAX_NUMBER_SHOWN = 6;

        /// <summary>
        /// The tags expander height is kept between these two values, from 70 to 400.
        /// </summary>
        public const double MIN_HEIGHT_TAGS_EXPANDER = 70;
        public const double MAX_HEIGHT_TAGS_EXPANDER = 400;
        /// <summary>
        /// Each type string must match the NodeType text that a node class assigns. InputFloat and
        /// InputInt set "InputFloat" and "InputInt" literally, which equal the constants here.
        /// </summary>
        public const string InputBitType   = "InputBit";
        public const string InputIntType   = "InputInt";
        public const string InputFloatType = "InputFloat";
        public const string InputDateTimeType = "InputDateTime";
        public const string InputTimeSpanType = "InputTimeSpan";
        public const string OutputBitType  = "OutputBit";
        public const string OutputIntType   = "OutputInt";
        public const string OutputFloatType = "OutputFloat";
        public const string OutputDateTimeType = "OutputDateTime";
        public const string OutputTimeSpanType = "OutputTimeSpan";
        public const string InternalMemoryBitType   = "InternalMemoryBit";
        public const string InternalMemoryIntType   = "InternalMemoryInt";
        public const string InternalMemoryFloatType = "InternalMemoryFloat";
        public const string InternalMemoryDateTimeType = "InternalMemoryDateTime";
        public const string InternalMemoryTimeSpanType = "InternalMemoryTimeSpan";
        public const string BooleanSourceType   = "BooleanSource";
        public const string NumericalSourceType = "NumericalSource";
        public const string StringSourceType = "StringSource";
        public const string DatetimeSourceType = "DatetimeSource";
        public const string ClockType = "Clock";
        public const string CycleTimeType = "CycleTime";
        public const string NotesNodeType = "NotesNode";
        public const string ResetDiagramNodeType = "ResetDiagramNode";
        public const string InternalCustomNodeType = "InternalCustomNode";
        public const string InternalCustomNodeAsyncType = "InternalCustomNodeAsync";
        /// <summary>
        /// Cap on how many logger lines are kept. With the 100 ms timer below, the logger view
        /// updates ten times per second.
        /// </summary>
        public const int MaxLineLoggerCount = 1000;
        public const int UpdateLoggerTimerInterval = 100;  // milliseconds  1000 = 1 second
        public const double MaxWidthGridImage = 300;  // maximum width allow when loading a imported grid
        public const double MaxHeightGridImage = 150; // maximum height allow when loading a imported grid
        public const int NumericaSourceDefaultMaxValue = 10000;  // maximum Value widget in the numerical source.

        // default values used by the nodePort classes when instantiated
        public static bool defaultSocketValueBool = false;
        /// <summary>
        /// These defaults are static fields, not const. Assigning one at run time changes the
        /// starting value for every socket created afterwards.
        /// </summary>
        public static byte defaultSocketValueByte = 0;
        public static short defaultSocketValueShort = 0;
        public static int defaultSocketValueInt = 0;
        public static long defaultSocketValueLong = 0;
        public static float defaultSocketValueFloat = 0.0f;
        public static double defaultSocketValueDouble = 0.0;
        public static string defaultSocketValueString = string.Empty;
        /// <summary>
        /// new DateTime() equals DateTime.MinValue, and new TimeSpan() is a zero duration.
        /// </summary>
        public static DateTime defaultSocketValueDateTime = new DateTime();
        public static TimeSpan defaultSocketValueTimeSpan = new TimeSpan();
    }
}
