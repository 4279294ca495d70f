/*
 * Wraps the Windows data-protection calls to encrypt or decrypt small buffers for the current
 * user. Input and entropy are copied to unmanaged memory, the native call runs without UI, and the
 * result is copied back before every buffer is released.
 */
using System.Runtime.InteropServices; using System.Security.Cryptography; using System.Text;
namespace MakerWorldMonitor.Release;
/// <summary>
/// Sequential layout matches the native blob: a byte count followed by a data pointer.
/// </summary>
internal static class SchemaProtection{[StructLayout(LayoutKind.Sequential)]private struct Blob{internal int Length;internal nint Data;}
 [DllImport("crypt32.dll",SetLastError=true,CharSet=CharSet.Unicode)]private static extern bool CryptProtectData(ref Blob input,string description,ref Blob entropy,nint reserved,nint prompt,int flags,out Blob output);
 [DllImport("crypt32.dll",SetLastError=true,CharSet=CharSet.Unicode)]private static extern bool CryptUnprotectData(ref Blob input,nint description,ref Blob entropy,nint reserved,nint prompt,int flags,out Blob output);
 [DllImport("kernel32.dll")]private static extern nint LocalFree(nint pointer);
 /// <summary>
 /// The legacy flag selects a different entropy string, so data protected under one setting cannot
 /// be unprotected under the other.
 /// </summary>
 internal static byte[] Transform(byte[] bytes,bool protect,bool legacy=false){byte[] purpose=Encoding.UTF8.GetBytes(legacy?"LandeRen/licensing/current-user/v1":"LandeRen/history/schema/v1");if(!OperatingSystem.IsWindows())throw new PlatformNotSupportedException();var input=new Blob{Length=bytes.Length,Data=Marshal.AllocHGlobal(bytes.Length)};var entropy=new Blob{Length=purpose.Length,Data=Marshal.AllocHGlobal(purpose.Length)};Blob output=default;
 try{Marshal.Copy(bytes,0,input.Data,bytes.Length);Marshal.Copy(purpose,0,entropy.Data,purpose.Length);
  // Flag 1 forbids any prompt, and results outside 1 byte to 64 KiB are refused.
  bool ok=protect?CryptProtectData(ref input,"LandeRen history schema",ref entropy,nint.Zero,nint.Zero,1,out output):CryptUnprotectData(ref input,nint.Zero,ref entropy,nint.Zero,nint.Zero,1,out output);if(!ok||output.Length is<1 or>64*1024)throw new CryptographicException("History schema checkpoint unreadable");
  byte[] result=new byte[output.Length];Marshal.Copy(output.Data,result,0,output.Length);return result;}
 finally{if(input.Data!=nint.Zero){Marshal.Copy(new byte[bytes.Length],0,input.Data,bytes.Length);Marshal.FreeHGlobal(input.Data);}
 // Input and output copies are zeroed before release, and the system-allocated output is freed
 // with LocalFree rather than FreeHGlobal.
 Marshal.FreeHGlobal(entropy.Data);if(output.Data!=nint.Zero){Marshal.Copy(new byte[output.Length],0,output.Data,output.Length);LocalFree(output.Data);}}}
}
