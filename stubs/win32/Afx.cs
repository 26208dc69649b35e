// Stand-in for MFC's AfxThrow functions: a C stand-in cannot raise what managed code catches, so
// these are managed methods of the library that throw the matching .NET exception.
using System;
using System.Runtime.InteropServices;

partial class Module
{
    public static void AfxThrowMemoryException() => throw new OutOfMemoryException();
    public static void AfxThrowOleException(int sc) => throw new COMException(null, sc);
    public static void AfxThrowInvalidArgException() => throw new ArgumentException();
}
