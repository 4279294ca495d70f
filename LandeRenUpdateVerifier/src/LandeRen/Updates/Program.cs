/*
 * Command-line entry that verifies the installed release, a downloaded installer against its
 * catalog, or an existing installation before upgrade or restore, or downloads and runs a newer
 * installer. Every command except usage starts from a signed manifest or catalog through
 * ReleaseIntegrity. Results are exit codes, and any exception becomes 10 with only the exception
 * type and HResult printed.
 */
using System.Net; using System.Diagnostics; using MakerWorldMonitor.Release;
namespace LandeRen.Updates;
internal static class Program{private static int Preflight(string target,bool recovery){var installed=ReleaseIntegrity.VerifyInstalled(AppContext.BaseDirectory);SchemaFloor.Check(false);string executable=Path.Combine(Path.GetFullPath(target),"MakerWorldMonitor.exe");if(!File.Exists(executable))return 0;if((File.GetAttributes(executable)&FileAttributes.ReparsePoint)!=0)throw new InvalidDataException("Linked installation");var version=FileVersionInfo.GetVersionInfo(executable);var existing=new Version(version.FileMajorPart,version.FileMinorPart,version.FileBuildPart,version.FilePrivatePart);if(existing<Version.Parse(installed.MinimumClientVersion))return 15;if(existing<=Version.Parse(installed.Revision))return 0;if(!recovery)return 14;if(!RollbackBackup.Present())return 16;return 0;}
 /// <summary>
 /// The ten-minute token covers both headers and body. Content-Length may be absent or wrong, so
 /// the limit and exact size are also enforced while streaming. CreateNew refuses an existing path,
 /// and Flush(true) writes the bytes to disk before the caller hashes them.
 /// </summary>
 private static async Task Fetch(HttpClient http,Uri uri,string path,long limit,long? exact=null){using var deadline=new CancellationTokenSource(TimeSpan.FromMinutes(10));using var response=await http.GetAsync(uri,HttpCompletionOption.ResponseHeadersRead,deadline.Token);if(response.StatusCode!=HttpStatusCode.OK||(response.Content.Headers.ContentLength is long length&&(length>limit||(exact.HasValue&&length!=exact))))throw new IOException("Download unavailable");await using var source=await response.Content.ReadAsStreamAsync(deadline.Token);await using var dest=new FileStream(path,FileMode.CreateNew,FileAccess.Write,FileShare.None);byte[] block=new byte[64*1024];long total=0;while(true){int n=await source.ReadAsync(block,deadline.Token);if(n==0)break;total+=n;if(total>limit)throw new InvalidDataException("Oversized download");await dest.WriteAsync(block.AsMemory(0,n),deadline.Token);}if(exact.HasValue&&total!=exact)throw new InvalidDataException("Truncated download");dest.Flush(true);}
 /// <summary>
 /// Redirects are disabled, so a 3xx reply fails Fetch's status check. Holding the installer open
 /// with read-only sharing keeps writers out between hashing and launch.
 /// </summary>
 private static async Task<int> Update(){var installed=ReleaseIntegrity.VerifyInstalled(AppContext.BaseDirectory);SchemaFloor.Check(false);string path=Directory.CreateTempSubdirectory("LandeRen-Free-").FullName;try{var handler=new HttpClientHandler{AllowAutoRedirect=false,UseCookies=false};using var http=new HttpClient(handler);string catalog=Path.Combine(path,"catalog.json");await Fetch(http,new Uri(ReleaseIntegrity.CatalogUrl),catalog,512*1024);var next=ReleaseIntegrity.Catalog(catalog);if(Version.Parse(next.Revision)<=Version.Parse(installed.Revision)){Console.WriteLine("The installed version is current.");return 0;}string setup=Path.Combine(path,next.Installer);await Fetch(http,new Uri(next.Url),setup,next.Size,next.Size);using var held=File.Open(setup,FileMode.Open,FileAccess.Read,FileShare.Read);ReleaseIntegrity.VerifyBytes(held,next.Size,next.Sha256);
  // The installer's exit code is returned as this tool's own. The held stream is disposed when the
  // try block ends, so cleanup can delete the files and then the emptied folder.
  var start=new ProcessStartInfo(setup){UseShellExecute=true,WorkingDirectory=path};using var process=Process.Start(start)??throw new IOException("Could not start installer");await process.WaitForExitAsync();return process.ExitCode;}finally{foreach(var file in Directory.EnumerateFiles(path))File.Delete(file);Directory.Delete(path);}}
 private static async Task<int> Main(string[] args){try{if(args is["--verify-release"]){ReleaseIntegrity.VerifyInstalled(AppContext.BaseDirectory);Console.WriteLine("Release verified");return 0;}
 // Returns 14 when the catalog's revision is older than this build's revision.
 if(args is["--verify-update",var catalog,var installer]){var entry=ReleaseIntegrity.Catalog(catalog);if(Version.Parse(entry.Revision)<Version.Parse(ReleaseIntegrity.Revision))return 14;using var held=File.OpenRead(installer);ReleaseIntegrity.VerifyBytes(held,entry.Size,entry.Sha256);Console.WriteLine("Installer verified");return 0;}
 if(args is["--preflight",var target,"upgrade" or "restore"])return Preflight(target,args[2]=="restore");
 if(args is["--update"])return await Update();
 Console.Error.WriteLine("Use --verify-release, --verify-update <catalog> <installer>, --preflight <folder> upgrade|restore, or --update.");return 2;}
 catch(Exception ex){Console.Error.WriteLine("Verification or update failed: "+ex.GetType().Name+" ("+ex.HResult.ToString("X8")+")");return 10;}}
}
