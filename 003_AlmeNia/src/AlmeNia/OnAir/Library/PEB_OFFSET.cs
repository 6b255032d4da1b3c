/*
 * Flags enum with two choices: current directory and command line.
 */
using System;

namespace AlmeNia.OnAir.Library
{
    [Flags]
    public enum PEB_OFFSET
    {
        CurrentDirectory,
        CommandLine
    }

}
