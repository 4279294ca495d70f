/*
 * Refuses to proceed when a protected schema checkpoint records any value other than 1. Two
 * checkpoint files under local application data are read if present, each decrypted with its own
 * entropy; with record set, the current one is created when absent.
 */
using System.Globalization; using System.Text;
namespace MakerWorldMonitor.Release;
internal static class SchemaFloor{private static string Local=>Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);private static void Read(string path,bool legacy){if(!File.Exists(path))return;if((File.GetAttributes(path)&FileAttributes.ReparsePoint)!=0)throw new InvalidDataException("Linked schema checkpoint");using var s=File.OpenRead(path);if(s.Length<=0||s.Length>64*1024)throw new InvalidDataException("Invalid schema checkpoint");
 // NumberStyles.None rejects signs and whitespace, and only the value 1 passes.
 var b=new byte[(int)s.Length];s.ReadExactly(b);if(!int.TryParse(Encoding.UTF8.GetString(SchemaProtection.Transform(b,false,legacy)),NumberStyles.None,CultureInfo.InvariantCulture,out int v)||v<1||v>1)throw new InvalidDataException("Incompatible history schema");}
 internal static void Check(bool record){Read(Path.Combine(Local,"LandeRen","Licensing","history-client-schema-floor.dpapi"),true);string p=Path.Combine(Local,"MakerWorld Dashboard","history-free-schema-v1.dpapi");Read(p,false);if(!record||File.Exists(p))return;Directory.CreateDirectory(Path.GetDirectoryName(p)!);string temp=p+"."+Guid.NewGuid().ToString("N");
 // Moving without overwrite fails if another writer created the file first, and the finally
 // removes any leftover temp file.
 try{using(var s=File.Open(temp,FileMode.CreateNew,FileAccess.Write,FileShare.None)){s.Write(SchemaProtection.Transform(Encoding.UTF8.GetBytes(1.ToString(CultureInfo.InvariantCulture)),true));s.Flush(true);}File.Move(temp,p,false);}finally{File.Delete(temp);}}
}
