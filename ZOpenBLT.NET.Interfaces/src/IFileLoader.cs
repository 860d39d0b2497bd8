/*
 * Declares a loader contract that opens a named file into a MemMap and exposes three strings.
 */
using System;

using ZOpenBLT.NET.HEXFiles;

namespace ZOpenBLT.NET.Interfaces
{
    public interface IFileLoader
    {

        MemMap OpenFileName(string FileName);
        String GetError();
        String FileExtension { get; }
        String Description { get; }

    }
}
