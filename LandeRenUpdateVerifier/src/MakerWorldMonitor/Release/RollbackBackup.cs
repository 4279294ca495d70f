/*
 * Decides whether a restore to an older release has a verified backup for every local history
 * account. Present holds the writer lock file exclusively while AccountReady checks the root
 * folder and each folder under Accounts. AccountReady compares the active generation's data and
 * audit hashes with its manifest, then looks for a backup receipt and files matching the same
 * values.
 */
using System.IO; using System.Security.Cryptography; using System.Text; using System.Text.Json;
namespace MakerWorldMonitor.Release;
internal static class RollbackBackup{
 private static string HistoryRoot=>Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"MakerWorld Dashboard");
 internal static bool Present()=>Present(HistoryRoot);
 /// <summary>
 /// A missing root or Accounts folder means nothing to protect. The exclusive open throws if
 /// another process has the lock file open, which reaches Main as exit 10.
 /// </summary>
 internal static bool Present(string root){if(!Directory.Exists(root))return true;Safe(root);string l=Path.Combine(root,"history-single-writer-v1.lock");using var x=File.Exists(l)?File.Open(l,FileMode.Open,FileAccess.Read,FileShare.None):null;if(!AccountReady(root))return false;var accounts=Path.Combine(root,"Accounts");if(!Directory.Exists(accounts))return true;Safe(accounts);return Directory.EnumerateDirectories(accounts).All(AccountReady);}
 private static void Safe(string path){if((File.GetAttributes(path)&FileAttributes.ReparsePoint)!=0)throw new InvalidDataException("Linked history or backup");}
 private static JsonDocument Metadata(string path){Safe(path);using var s=File.OpenRead(path);if(s.Length<=0||s.Length>64*1024)throw new InvalidDataException("Invalid backup metadata");var d=JsonDocument.Parse(s,new JsonDocumentOptions{MaxDepth=8});try{ReleaseIntegrity.RejectDuplicateProperties(d.RootElement);return d;}catch{d.Dispose();throw;}}
 /// <summary>
 /// Yields uppercase hex, so stored digests must be uppercase to compare equal.
 /// </summary>
 private static string HashFile(string path){Safe(path);using var s=File.OpenRead(path);return Convert.ToHexString(SHA256.HashData(s));}
 /// <summary>
 /// Without a manifest the account is ready only when no generation folder, data file, previous
 /// manifest or managed-generations marker exists.
 /// </summary>
 private static bool AccountReady(string dir){Safe(dir);string marker=Path.Combine(dir,"history-manifest-v1.json"),gens=Path.Combine(dir,"HistoryGenerations");if(!File.Exists(marker))return!Directory.Exists(gens)&&!File.Exists(Path.Combine(dir,"data-v08.json"))&&!File.Exists(marker+".previous")&&!File.Exists(Path.Combine(dir,"history-fix12-managed-generations-v1.json"));using var json=Metadata(marker);var r=json.RootElement;string key=r.GetProperty("AccountKey").GetString()!,active;
 // Missing properties, folders or hashed files throw instead of returning false.
 if(r.GetProperty("Format").GetString()!="LandeRen-HistoryGenerations-1"||key!=Path.GetFileName(dir))return false;var a=r.GetProperty("Active");active=a.GetProperty("Id").GetString()!;string data=a.GetProperty("DataSha256").GetString()!,audit=a.GetProperty("AuditSha256").GetString()!;if(active==null||!Guid.TryParseExact(active,"N",out _)||!ReleaseIntegrity.IsDigest(data?.ToLowerInvariant())||!ReleaseIntegrity.IsDigest(audit?.ToLowerInvariant()))return false;Safe(gens);string gdir=Path.Combine(gens,active);Safe(gdir);if(HashFile(Path.Combine(gdir,"data-v08.json"))!=data||HashFile(Path.Combine(gdir,"scan-audit-v1.4.0.json"))!=audit)return false;
 string backups=Path.Combine(dir,"Backups");if(!Directory.Exists(backups))return false;Safe(backups);
 // Any one fully matching receipt suffices. Its data file is the receipt name without
 // ".receipt.json": data-v08_A.json.receipt.json names data-v08_A.json and
 // data-v08_A.json.audit.json.
 foreach(var receipt in Directory.EnumerateFiles(backups,"data-v08_*.json.receipt.json")){using var rj=Metadata(receipt);var root=rj.RootElement;if(root.GetProperty("Format").GetString()!="LandeRen-VerifiedBackup-1"||root.GetProperty("AccountKey").GetString()!=key||root.GetProperty("GenerationId").GetString()!=active||root.GetProperty("Count").GetInt32()!=a.GetProperty("Count").GetInt32()||root.GetProperty("DataSha256").GetString()!=data||root.GetProperty("AuditSha256").GetString()!=audit)continue;string d=receipt[..^".receipt.json".Length];if(HashFile(d)==data&&HashFile(d+".audit.json")==audit)return true;}return false;}
}
