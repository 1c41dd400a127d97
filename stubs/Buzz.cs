// Stand-in for Buzz's machine SDK (MachineInterface.h): the host's types that the module's signatures name.
// Buzz itself is the host and is not rebuilt; these are opaque native classes, sized as the module's layout implies.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The machine's base: the bytes of mi before its extension interface.
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct CMachineInterface
{
}

// The extension interface's base: its vtable pointer, before miex's machine pointer at offset 4.
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct CMachineInterfaceEx
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct CMachineDataInput
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct CMachineDataOutput
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct CEnvelopeInfo
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct CPattern
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct CSequence
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct CMachine
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct CDrawPatternBoxContext
{
}
