/*
 * Wraps a native find handle that the runtime releases by calling FindClose; zero and minus one
 * mark it invalid.
 */
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.Experimental.IO.Interop
{
  [SecurityCritical]
  internal sealed class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
  {
    internal SafeFindHandle() : base(true)
    {
    }

    protected override bool ReleaseHandle()
    {
      return NativeMethods.FindClose(this.handle);
    }
  }
}
