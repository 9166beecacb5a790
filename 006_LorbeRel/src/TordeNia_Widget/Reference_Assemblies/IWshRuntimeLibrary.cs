/*
 * COM interop declaration of the Windows Script Host shortcut object, so .NET code can set a
 * shortcut's target, working directory, description and window style and then save it. String
 * members are marshalled as BSTRs.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
  /// <summary>
  /// TypeIdentifier together with the Guid lets the runtime treat this declaration as the same type
  /// as other declarations of this COM interface.
  /// </summary>
  [TypeIdentifier]
  [DefaultMember("FullName")]
  [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
  [ComImport]
  public interface IWshShortcut
  {
    [DispId(0)]
    string FullName { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    /// <summary>
    /// Placeholder that takes up two vtable slots, so the members after it keep the slot positions
    /// the COM interface expects.
    /// </summary>
    void _VtblGap1_2();

    [DispId(1001)]
    string Description { [DispId(1001), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1001), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    void _VtblGap2_5();

    [DispId(1005)]
    string TargetPath { [DispId(1005), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1005), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    [DispId(1006)]
    int WindowStyle { [DispId(1006), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(1006), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

    [DispId(1007)]
    string WorkingDirectory { [DispId(1007), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1007), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

    void _VtblGap3_1();

    /// <summary>
    /// Writes the shortcut with the property values set above to its file.
    /// </summary>
    [DispId(2001)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Save();
  }
}
